/*
 * Tests MonologueManager on a started core, with a ContextOwner as the screen stack that the
 * tutorial panel is pushed onto. The first test takes one tutorial monologue through its first
 * show, its close, a repeat and a forced repeat. At each step it checks the panel, the
 * viewed-monologue save data and how many times the close callback ran. The second test checks
 * that a monologue from an ordinary row never opens the tutorial panel, even when forced.
 */
using DI;
using SaveData;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Monologues on the persistent core with one screen owner: the rows of MonologueMetaZalviRel decide which are shown,
    // and a monologue seen once is not shown again unless forced.
    public class TutorMonologueTest : CoreTest
    {
        private const int TutorialRestart = 1;    // "#tut_Restart", a tutorial monologue
        private const int RivalIntro = 3;         // "#monologue_rival_intro", an ordinary one

        /// <summary>
        /// Starts the core with MonologueManager on the keep-alive object, then returns a new owner
        /// on its own object; each test calls it before ShowMonologue.
        /// </summary>
        private static ContextOwner StartMonologues()
        {
            StartCore(keepAlive => Example.Scenes.Add<MonologueManager>(keepAlive));
            return new GameObject("UI").AddComponent<ContextOwner>();
        }

        [Fact]
        public void TutorialMonologueIsShownOnceThenSkippedUnlessForced()
        {
            ContextOwner owner = StartMonologues();
            var viewed = DependencyInjector.Resolve<SaveDataProxy>().Get<ViewedMonologuesSaveData>();
            int closed = 0;

            MonologueManager.ShowMonologue(owner, TutorialRestart, () => closed++);
            Assert.True(owner.IsActive<UITutorMonologuePanelContext>());
            Assert.False(viewed.IsMonologueViewed(TutorialRestart));
            Assert.Equal(0, closed);

            // Closing the panel marks the monologue viewed and runs the callback: before the pop,
            // viewed is false and closed is 0; after it, they are true and 1.
            owner.Pop();
            Assert.False(owner.IsActive<UITutorMonologuePanelContext>());
            Assert.True(viewed.IsMonologueViewed(TutorialRestart));
            Assert.Equal(1, closed);

            // A repeat of a viewed monologue opens no panel and runs the callback at once, so
            // closed goes from 1 to 2.
            MonologueManager.ShowMonologue(owner, TutorialRestart, () => closed++);
            Assert.False(owner.IsActive<UITutorMonologuePanelContext>());
            Assert.Equal(2, closed);

            // Forcing reopens the panel and the callback waits for its close, so closed stays at
            // 2.
            MonologueManager.ShowMonologue(owner, TutorialRestart, () => closed++, forceShow: true);
            Assert.True(owner.IsActive<UITutorMonologuePanelContext>());
            Assert.Equal(2, closed);
        }

        [Fact]
        public void OrdinaryMonologueRowIsNotShownAsATutorialPanel()
        {
            ContextOwner owner = StartMonologues();

            MonologueManager.ShowMonologue(owner, RivalIntro, () => { }, forceShow: true);

            Assert.False(owner.IsActive<UITutorMonologuePanelContext>());
        }
    }
}
