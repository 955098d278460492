/*
 * Tests for the track render systems, each built in a bare scene from new GameObjects: a camera or
 * camera position, cube-bounded mesh renderers, and one CullingSystem, ShadowmapSystem or
 * ImposterSystem whose UpdateLoop the test calls by hand, then checks renderer flags and node
 * state. Quality levels are switched by calling QualityManager's private static SetQualitySettings
 * through reflection, so a test can change settings mid-run and see the systems react at once.
 * Shadowmap and imposter nodes pair a CullingObject with their own object and are registered into
 * the system; an Environment object is made before those systems' Init. Further tests cover
 * TrackItemRenderer disposal, SegmentTreeSorter's triangle order and MainRender's pause across a
 * quality change.
 */
using System.Linq;
using System.Reflection;
using Rendering;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The track's render systems (TrackRender's culling, shadowmap baking and imposters): which track items they show,
    // bake and replace by a billboard as the camera moves.
    public class RenderingTest : EngineTest
    {
        // A track item: a 10 m cube of one mesh renderer at the given place.
        static MeshRenderer Item(Vector3 position, bool enabled = true)
        {
            var go = new GameObject("item");
            go.transform.position = position;
            // Two opposite corners are enough for RecalculateBounds to give a box from -5 to 5 on
            // each axis around the object's position; the mesh has no triangles.
            var mesh = new Mesh { vertices = new[] { new Vector3(-5f, -5f, -5f), new Vector3(5f, 5f, 5f) } };
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.enabled = enabled;
            return renderer;
        }

        /// <summary>
        /// Wraps the renderers in one CullingObject, so they share one visibility; the empty
        /// ObjectRandomView array gives it no random views.
        /// </summary>
        static CullingObject Culled(params MeshRenderer[] renderers)
        {
            return new CullingObject(renderers, new ObjectRandomView[0]);
        }

        // The quality level that QualityManager applies at its Awake (from its QualityDatabase asset).
        static void ApplyQuality(Rendering.QualitySettings settings)
        {
            // Looked up by name: if the method is renamed or its signature changes, GetMethod
            // returns null and Invoke throws, failing every test that applies a quality.
            typeof(QualityManager).GetMethod("SetQualitySettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { settings });
        }

        static Rendering.QualitySettings Quality()
        {
            // A fresh instance holds the type's default values; each test then sets only the
            // fields it checks.
            return ScriptableObject.CreateInstance<Rendering.QualitySettings>();
        }

        [Fact]
        public void CullingHidesWhatLeavesTheCameraFrustumAndFollowsTheFloatingOrigin()
        {
            var camera = new GameObject("camera").AddComponent<Camera>();
            // With aspect 1 the frustum is as wide as it is high. The item at x 300, z 40 lies far
            // outside it, and the one at z 1200 lies past a new camera's default far plane of 1000
            // m.
            camera.aspect = 1f;
            var system = new GameObject("TrackRender").AddComponent<CullingSystem>();
            system.Init();

            MeshRenderer ahead = Item(new Vector3(0f, 0f, 50f));
            // Switched off before registering: the asserts below show culling leaves it off even
            // while its object is visible.
            MeshRenderer lampOff = Item(new Vector3(2f, 0f, 50f), false);
            MeshRenderer behind = Item(new Vector3(0f, 0f, -50f));
            MeshRenderer aside = Item(new Vector3(300f, 0f, 40f));
            MeshRenderer beyondFar = Item(new Vector3(0f, 0f, 1200f));
            CullingObject aheadObject = Culled(ahead, lampOff), behindObject = Culled(behind);
            CullingObject asideObject = Culled(aside), farObject = Culled(beyondFar);
            foreach (CullingObject o in new[] { aheadObject, behindObject, asideObject, farObject }) system.Register(o);

            system.UpdateLoop(camera);
            Assert.True(aheadObject.isVisible);
            Assert.True(ahead.enabled);
            Assert.False(lampOff.enabled);
            Assert.False(behindObject.isVisible);
            Assert.False(behind.enabled);
            Assert.False(aside.enabled);
            Assert.False(beyondFar.enabled);

            // Turned 180 degrees the camera faces -z, so the items at z -50 and z 50 swap places
            // in view.
            camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            system.UpdateLoop(camera);
            Assert.False(ahead.enabled);
            Assert.True(behind.enabled);

            // the world moved 100 m back under the camera: what was behind is now ahead of it
            camera.transform.rotation = Quaternion.identity;
            // Only the system is told of the shift; the renderers' transforms are not moved by the
            // test.
            system.ChangeWorldOrigin(new Vector3(0f, 0f, -100f));
            system.UpdateLoop(camera);
            Assert.True(behind.enabled);
            Assert.True(ahead.enabled);
            Assert.False(lampOff.enabled);

            // Once unregistered the object is no longer updated: facing back again would hide it,
            // but its renderer keeps the enabled state of the last update.
            system.Unregister(behindObject);
            camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            system.UpdateLoop(camera);
            Assert.True(behind.enabled);
        }

        ShadowmapSystem NewShadowmapSystem()
        {
            new GameObject("Environment").AddComponent<Environment>();
            var go = new GameObject("TrackRender");
            var system = go.AddComponent<ShadowmapSystem>();
            // Set before Init so the system has a single texture format, ARGB32, to use.
            typeof(ShadowmapSystem).GetField("m_preferredTextureFormats", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(system, new[] { RenderTextureFormat.ARGB32 });
            system.Init();
            return system;
        }

        static ShadowmapSystemNode Node(ShadowmapSystem system, Vector3 position, out CullingObject culling)
        {
            MeshRenderer renderer = Item(position);
            culling = Culled(renderer);
            // The release callback hands the object's render texture back to the system when its
            // map is dropped.
            var node = new ShadowmapSystemNode { cullingObject = culling, shadowmapObject = new ShadowmapObject(new[] { renderer }, system.ReleaseRenderTexture) };
            system.Register(node);
            return node;
        }

        /// <summary>
        /// One UpdateLoop is one baking step, with the camera given as a position only.
        /// </summary>
        static void Bake(ShadowmapSystem system, Vector3 camera, int steps)
        {
            for (int i = 0; i < steps; i++) system.UpdateLoop(camera);
        }

        [Fact]
        public void ShadowmapsAreBakedForVisibleItemsWithinBakingDistanceOneAtATimeAndDroppedOutOfReach()
        {
            ShadowmapSystem system = NewShadowmapSystem();
            var quality = Quality();
            // With a 400 m reach, the item at z 100 is in reach, the one at z 900 is not, and the
            // one at z 150 is in reach but hidden below.
            quality.shadowmapBakery.bakingDistance = 400f;
            ApplyQuality(quality);

            CullingObject nearCulling, farCulling, hiddenCulling;
            ShadowmapSystemNode near = Node(system, new Vector3(0f, 0f, 100f), out nearCulling);
            ShadowmapSystemNode far = Node(system, new Vector3(0f, 0f, 900f), out farCulling);
            ShadowmapSystemNode hidden = Node(system, new Vector3(0f, 0f, 150f), out hiddenCulling);
            hiddenCulling.SetVisibility(false);

            // Three steps are not enough to finish the near map, 19 are; the far and hidden items
            // stay unbaked throughout.
            Bake(system, Vector3.zero, 3);
            Assert.True(near.shadowmapObject.requireComputing, "a bake takes its steps over several frames");
            Bake(system, Vector3.zero, 16);
            Assert.False(near.shadowmapObject.requireComputing);
            Assert.NotNull(near.shadowmapObject.projectedShadowmap);
            Assert.True(far.shadowmapObject.requireComputing);
            Assert.True(hidden.shadowmapObject.requireComputing);

            // the camera drove on: the far item comes in reach and is baked, the near one falls behind and is dropped
            Bake(system, new Vector3(0f, 0f, 700f), 16);
            // From z 700 the far item is 200 m away, inside the 400 m reach, and the near one 600
            // m away, outside it.
            Assert.False(far.shadowmapObject.requireComputing);
            Assert.True(near.shadowmapObject.requireComputing);

            // a quality without shadowmaps bakes nothing more
            var off = Quality();
            off.shadowmapBakery.enabled = false;
            ApplyQuality(off);
            // Applying the quality alone, before any UpdateLoop, already drops the far item's
            // baked map.
            Assert.True(far.shadowmapObject.requireComputing, "a quality change drops the baked maps");
            Bake(system, new Vector3(0f, 0f, 700f), 16);
            Assert.True(far.shadowmapObject.requireComputing);
        }

        /// <summary>
        /// Items farther than minViewDistance from the camera become imposters.
        /// </summary>
        ImposterSystem NewImposterSystem(float minViewDistance)
        {
            new GameObject("Environment").AddComponent<Environment>();
            var quality = Quality();
            quality.imposterSettings.minViewDistance = minViewDistance;
            ApplyQuality(quality);
            var system = new GameObject("TrackRender").AddComponent<ImposterSystem>();
            system.Init();
            return system;
        }

        static ImposterSystemNode Imposter(ImposterSystem system, MeshRenderer renderer)
        {
            // The imposter's render texture goes back to the system through this callback.
            var node = new ImposterSystemNode { cullingObject = Culled(renderer), imposterObject = new ImposterObject(system.ReleaseRenderTexture) };
            system.Register(node);
            return node;
        }

        [Fact]
        public void FarItemsAreReplacedByImpostersOnePerFrameAndComeBackWhenNear()
        {
            // With a 500 m threshold, the item at 200 m keeps its meshes and those at 800 m and
            // about 1400 m are candidates.
            ImposterSystem system = NewImposterSystem(500f);
            MeshRenderer nearRenderer = Item(new Vector3(0f, 0f, 200f));
            MeshRenderer farRenderer = Item(new Vector3(0f, 0f, 800f));
            MeshRenderer farther = Item(new Vector3(30f, 0f, 1400f));
            ImposterSystemNode near = Imposter(system, nearRenderer), far = Imposter(system, farRenderer), farthest = Imposter(system, farther);

            // A single update makes only one imposter, for the item at 800 m; the one at about
            // 1400 m waits for the next update.
            system.UpdateLoop(Vector3.zero);
            Assert.False(near.imposterObject.isCreated);
            Assert.True(nearRenderer.enabled);
            Assert.True(far.imposterObject.isCreated);
            Assert.False(farRenderer.enabled);
            Assert.False(farthest.imposterObject.isCreated);
            Assert.True(farther.enabled);

            system.UpdateLoop(Vector3.zero);
            Assert.True(farthest.imposterObject.isCreated);
            Assert.False(farther.enabled);

            // seen from a few metres aside the angle stays under the threshold: the billboard is kept
            system.UpdateLoop(new Vector3(10f, 0f, 0f));
            Assert.True(far.imposterObject.isCreated);
            // Both far items now have an imposter child, named "imposter", under the system.
            Assert.Equal(2, system.GetComponentsInChildren<Transform>().Count(t => t.name == "imposter"));

            // from 200 m aside it is rendered again
            var before = system.GetComponentsInChildren<Transform>().Where(t => t.name == "imposter").ToArray();
            // Two updates from 200 m aside, so that each billboard is made anew; none of the old
            // imposter transforms remain afterwards.
            system.UpdateLoop(new Vector3(200f, 0f, 0f));
            system.UpdateLoop(new Vector3(200f, 0f, 0f));
            var after = system.GetComponentsInChildren<Transform>().Where(t => t.name == "imposter").ToArray();
            Assert.Empty(after.Intersect(before));

            // the camera drove up to the far item: its own meshes come back
            system.UpdateLoop(new Vector3(0f, 0f, 700f));
            Assert.False(far.imposterObject.isCreated);
            Assert.True(farRenderer.enabled);
            Assert.True(farthest.imposterObject.isCreated);
        }

        [Fact]
        public void ImpostersAreOffWhenTheQualityDisablesThem()
        {
            ImposterSystem system = NewImposterSystem(500f);
            ImposterSystemNode far = Imposter(system, Item(new Vector3(0f, 0f, 800f)));
            system.UpdateLoop(Vector3.zero);
            Assert.True(far.imposterObject.isCreated);

            var off = Quality();
            off.imposterSettings.enabled = false;
            ApplyQuality(off);
            // Disabling imposters removes the billboard on the quality change itself, and the next
            // UpdateLoop does not make it again; the item's culling object stays visible.
            Assert.False(far.imposterObject.isCreated);
            system.UpdateLoop(Vector3.zero);
            Assert.False(far.imposterObject.isCreated);
            Assert.True(far.cullingObject.isVisible);
        }

        // A track item shown while no track render is up is culled only (its renderers hidden as TrackItem does), and is let go.
        [Fact]
        public void ATrackItemShownWithoutTheTrackRenderIsCulledOnly()
        {
            MeshRenderer item = Item(new Vector3(0f, 0f, 50f));
            var renderer = new TrackItemRenderer();
            // No track render system is created in this test, only the renderer's own culling
            // object.
            renderer.Init(new[] { item }, new ObjectRandomView[0]);
            renderer.cullingObject.SetVisibility(false, false);
            renderer.Dispose();
            // After Dispose the item's renderer stays hidden, as the culling object set it.
            Assert.False(item.enabled);
        }

        // A segment's tree mesh is sorted from the triangle farthest from the segment to the nearest, many at the same distance.
        [Fact]
        public void TreeTrianglesAreSortedFromTheFarthestToTheNearestOfTheirSegment()
        {
            TrackItem segment = new GameObject("segment").AddComponent<TrackItem>();
            var vertices = new System.Collections.Generic.List<Vector3>();
            // Each triangle is three copies of one corner: its direction is chosen by i % 4 and
            // its distance by i % 3, so i 4 lies 20 m to the right; 20 triangles share only three
            // distances, 10, 20 and 30 m.
            Vector3[] ways = { Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
            for (int i = 0; i < 20; i++)
            {
                Vector3 corner = ways[i % 4] * (10f * (1 + i % 3));
                vertices.AddRange(new[] { corner, corner, corner });
            }
            var tree = new GameObject("tree");
            // Triangles index the vertices in order, 0 to 59, so the unsorted mesh mixes the
            // distances.
            tree.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = vertices.ToArray(), triangles = Enumerable.Range(0, 60).ToArray() };

            SegmentTreeSorter.SortMeshForSegment(segment, tree, tree.GetComponentsInChildren<MeshFilter>());

            Mesh sorted = tree.GetComponent<MeshFilter>().mesh;
            // The first vertex of each triangle gives its distance from the segment at the origin,
            // rounded to whole metres so equal distances compare equal.
            float[] distances = sorted.triangles.Where((v, i) => i % 3 == 0).Select(v => Mathf.Round(sorted.vertices[v].magnitude)).ToArray();
            Assert.Equal(distances.OrderByDescending(d => d), distances);
        }

        // A screen that pauses the main render (the settings) shows its frozen frame; a quality change meanwhile makes the image
        // anew at the new resolution, and it holds the frame again, not a blank.
        [Fact]
        public void APausedMainRenderKeepsItsFrameThroughAQualityChange()
        {
            var camera = new GameObject("camera").AddComponent<Camera>();
            // The MainCamera tag makes it the camera Camera.main finds; the solid red background
            // gives the frame a colour to check.
            camera.gameObject.tag = "MainCamera";
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.red;
            ApplyQuality(Quality());
            new GameObject("render").AddComponent<MainRender>();
            MainRender.Pause();
            // The width of the paused frame at the default quality, used to check the halved
            // resolution below.
            int width = MainRender.sceneImage.width;

            var lower = Quality();
            // A resolution scale of 50 halves the image, so a width of, say, 1024 becomes 512.
            lower.mainRender.resolutionScale = 50;
            ApplyQuality(lower);
            // The pixel is read while the render is still paused, so it comes from the remade
            // frozen image; red there means it holds the camera's frame, not a blank.
            RenderTexture.active = MainRender.sceneImage;
            var pixel = new Texture2D(1, 1);
            pixel.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
            MainRender.Continue();

            Assert.Equal(width / 2, MainRender.sceneImage.width);
            Assert.Equal(Color.red, pixel.GetPixel(0, 0));
        }
    }
}
