using UnityEngine;
using Xunit;

namespace Tests
{
    // The floating origin (src/AndroidProject/.../FloatingSpace): when the anchor (the player's car) gets farther than the
    // threshold from the origin on the ground plane, the world is shifted back under it.
    public class FloatingOriginTest : EngineTest
    {
        [Fact]
        public void TheWorldShiftsBackUnderThePlayerPastTheThreshold()
        {
            var player = new GameObject("Player");
            player.AddComponent<FloatingAnchor>();
            new GameObject("FloatingOrigin").AddComponent<FloatingOrigin>();
            var house = new GameObject("House");
            house.transform.position = new Vector3(150f, 5f, 40f);
            house.AddComponent<SimpleFloatingObject>();
            var parked = new GameObject("Parked");
            parked.transform.position = new Vector3(10f, 0f, 10f);
            parked.AddComponent<SimpleFloatingObject>();
            parked.SetActive(false);

            // 99 m away on the ground (and high up): still within the threshold
            player.transform.position = new Vector3(60f, 300f, 78.7f);
            Engine.Frame();
            Assert.Equal(new Vector3(150f, 5f, 40f), house.transform.position);
            Assert.Equal(Vector3.zero, FloatingOrigin.wasOriginChanged);

            // The ground distance here is √(60² + 90²) ≈ 108.2 m, past the threshold. The shift is
            // (60, 0, 90), and every object's y is kept.
            player.transform.position = new Vector3(60f, 3f, 90f);
            Engine.Frame();
            Assert.Equal(new Vector3(0f, 3f, 0f), player.transform.position);
            Assert.Equal(new Vector3(90f, 5f, -50f), house.transform.position);
            // An inactive object is not shifted.
            Assert.Equal(new Vector3(10f, 0f, 10f), parked.transform.position);
            Assert.Equal(new Vector3(60f, 0f, 90f), FloatingOrigin.wasOriginChanged);
            Assert.Equal(new Vector3(60f, 0f, 90f), FloatingOrigin.floatingOffset);

            // wasOriginChanged holds the shift for one frame only.
            Engine.Frame();
            Assert.Equal(Vector3.zero, FloatingOrigin.wasOriginChanged);

            // A 120 m ground distance triggers a shift of (−120, 0, 0). The house moves from x 90
            // to 210, and the total offset becomes 60 − 120 = −60.
            player.transform.position = new Vector3(-120f, 3f, 0f);
            Engine.Frame();
            Assert.Equal(new Vector3(210f, 5f, -50f), house.transform.position);
            Assert.Equal(new Vector3(-60f, 0f, 90f), FloatingOrigin.floatingOffset);
        }
    }
}
