/*
 * Builds a marker whose two grips are XR grab interactables and drives weapon_interactable through
 * a one-handed grab, two-handed aiming, letting go, parenting to the holder, and a run as a
 * networked client, checking the marker's Rigidbody and grip transforms after each frame. Part<T>
 * makes each grip or hand a child on the Hands layer, under the marker unless another parent is
 * given, so the grips move with the marker's transform. A second test checks that VRIK_Pass_Hands
 * picks up the VRIK on its own object when it starts.
 */
using RootMotion.FinalIK;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;

// The marker held in the hands.
public class HandsTests : SceneTest
{
    /// <summary>
    /// xUnit makes a new test-class instance for each test, so every test starts with its own
    /// marker object.
    /// </summary>
    private readonly GameObject _marker = new GameObject("Marker");

    /// <summary>
    /// New objects sit at the world origin, and SetParent keeps world position, so a part made
    /// under a marker at the origin starts with a local position of zero.
    /// </summary>
    private T Part<T>(string name, GameObject parent = null) where T : Component
    {
        var part = new GameObject(name) { layer = LayerMask.NameToLayer("Hands") };
        part.transform.SetParent((parent ?? _marker).transform);
        return part.AddComponent<T>();
    }

    [Fact]
    public void HandsMoveAimAndPivotTheMarkerAndOnlineOnlyItsOwner()
    {
        // The player's velocity (0, 0, 2) should show up in the marker's velocity while the marker
        // is held.
        var player = new GameObject("Player").AddComponent<Rigidbody>();
        player.velocity = new Vector3(0, 0, 2);
        var hand = Part<XRBaseInteractor>("Hand", player.gameObject);
        hand.transform.position = new Vector3(1, 0, 0);
        var (first, second) = (Part<XRGrabInteractable>("First"), Part<XRGrabInteractable>("Second"));
        var rb = _marker.AddComponent<Rigidbody>();
        _marker.AddComponent<Paintball_Marker>();
        // Set assigns the named fields: the Rigidbody, both grips, an origin for the second grip,
        // and a velocityScale of 10 that the first assertion depends on.
        var weapon = _marker.AddComponent<weapon_interactable>().Set("rb", rb).Set("firstHand", first).Set("secondHand", second)
            .Set("secondHandOrigin", new GameObject("Origin").transform).Set("velocityScale", 10f);
        weapon.model = new GameObject("Model");
        Frames(1);

        first.Select(hand);
        weapon.FirstHandActivated();
        Frames(1);
        // The expected (10, 0, 2) is velocityScale 10 times the 1-unit x gap between the first
        // grip at the origin and the hand at (1, 0, 0), plus the player's (0, 0, 2).
        Assert.Equal(new Vector3(10, 0, 2), rb.velocity);

        second.Select(hand);
        weapon.SecondHandActivated();
        // lerpForce is set after SecondHandActivated, so the next frame steers at full force
        // toward the second grip, which is moved 3 units up.
        weapon.lerpForce = 1;
        second.transform.position = new Vector3(0, 3, 0);
        rb.angularVelocity = Vector3.one;
        Frames(1);
        // turn is the axis that would rotate the marker's forward toward the second grip.
        var turn = Vector3.Cross(_marker.transform.forward, second.transform.position - _marker.transform.position);
        Assert.False(first.trackRotation);
        // A positive dot product together with a zero cross product means the angular velocity
        // points along turn, in the same direction, rather than keeping the (1, 1, 1) set before
        // the frame.
        Assert.True(Vector3.Dot(rb.angularVelocity, turn) > 0 && Vector3.Cross(rb.angularVelocity, turn) == Vector3.zero);

        first.Select(null);
        weapon.FirstHandDeactivated();
        Frames(1);
        // With only the second hand still holding, the marker is expected to turn kinematic and
        // its first grip to move onto the second grip at (0, 3, 0).
        Assert.Equal((true, new Vector3(0, 3, 0)), (rb.isKinematic, first.transform.position));

        weapon.SecondHandDeactivated();
        // When the second hand also lets go, the test expects physics back on, rotation tracking
        // restored on the first grip, and the second grip back at its local origin.
        Assert.Equal((false, true, Vector3.zero), (rb.isKinematic, first.trackRotation, second.transform.localPosition));

        first.Select(hand);
        weapon.ParentToInteractor();
        // The marker is expected to go under the player object that carries the hand, not under
        // the hand itself.
        Assert.Same(player.transform, _marker.transform.parent);
        weapon.Unparent();
        Assert.Null(_marker.transform.parent);

        // The first grip is still held by the hand. Once a NetworkManager runs as a client, the
        // frame must leave the velocity at zero, since this instance is not the marker's owner.
        new GameObject("Network").AddComponent<NetworkManager>().StartClient();
        rb.velocity = Vector3.zero;
        Frames(1);
        Assert.Equal(Vector3.zero, rb.velocity);
    }

    [Fact]
    public void PassHandsFindsItsVrikOnStart()
    {
        var vrik = _marker.AddComponent<VRIK>();
        var passHands = _marker.AddComponent<VRIK_Pass_Hands>();
        Frames(1);
        // vrik is a private instance field, so the test reads it through reflection.
        Assert.Same(vrik, typeof(VRIK_Pass_Hands).GetField("vrik", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(passHands));
    }
}
