/*
 * Moves a two-handed grabbed weapon with rigidbody physics instead of parenting it to the hands.
 * The first hand pulls the body toward its interactor by setting velocity. When a second hand
 * holds the fore grip, the body is turned toward it by torque, or, if the first hand has let go,
 * it pivots on the fore grip kinematically. The Activated and Deactivated methods set the flags
 * that FixedUpdate reads, and FirstHandActivated must run before the velocity pull because it
 * fetches the player's rigidbody. Online, only the owner of the Paintball_Marker on the same
 * object runs this.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

public class weapon_interactable : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;
    [SerializeField] private float maxAngularVelocity = 12f;

    [SerializeField] private XRBaseInteractable firstHand;
    [SerializeField] private XRBaseInteractable secondHand;

    [SerializeField] private Transform secondHandOrigin;
    [SerializeField] private Rigidbody secondHandRb;
    [SerializeField] private float velocityScale;

    public float lerpForce;

    public GameObject model;

    private bool secondHandActive = false;
    private bool firsthandActive = false;


    private Vector3 oldTorque;
    private Vector3 lastSecondHandPosition;
    private XRGrabInteractable firstHandGrab;
    private XRGrabInteractable secondHandGrab;

    private Rigidbody playerRb;
    private Vector3 storedFirstHandPos;

    private Vector3 delta;

    private Paintball_Marker marker;

    private void OnValidate()
    {
        if(rb != null)
        {
            // Applies the cap as soon as the value is edited in the Inspector, not only at Start.
            rb.maxAngularVelocity = maxAngularVelocity;
        }
    }

    void Start()
    {
        marker = GetComponent<Paintball_Marker>();
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.maxAngularVelocity = maxAngularVelocity;
        // Rotation tracking can only be toggled on grab interactables, so these fields stay null
        // for other interactable types and the later null checks skip them.
        if (firstHand as XRGrabInteractable != null)
        {
            firstHandGrab = (XRGrabInteractable)firstHand;
        }
        if (secondHand as XRGrabInteractable != null)
        {
            secondHandGrab = (XRGrabInteractable)secondHand;
        }
    }

    void Update()
    {
        if (Utils.IsOnline && !marker.IsOwner) return; 

        if (firstHand.selectingInteractor != null)
        {
            // Records how far the holding hand moved since the last frame, and the position to
            // compare against next frame.
            delta = firstHand.selectingInteractor.transform.position - storedFirstHandPos;
            storedFirstHandPos = firstHand.selectingInteractor.transform.position;
        }

    }

    void FixedUpdate()
    {
        if (Utils.IsOnline && !marker.IsOwner) return;

        // Only interactors on the Hands layer pull the weapon by velocity.
        if (firstHand.selectingInteractor != null && firstHand.selectingInteractor.gameObject.layer == LayerMask.NameToLayer("Hands"))
        {
            UpdatePosition();
        }

        if (secondHandActive)
        {
            if (firstHand.selectingInteractor != null)
            {
                FollowSecondHand();
            }
            else if (!firsthandActive)
            {
                PivotOnSecondHand();
            }
        }
        else
        {
            // With no second hand, the fore-grip interactable is returned to its rest position
            // every physics step.
            secondHand.transform.localPosition = secondHandOrigin.transform.localPosition;
        }
    }

    private void UpdatePosition()
    {
        if (rb.isKinematic) return;

        Vector3 difference = firstHand.selectingInteractor.transform.position - transform.position;
        // Velocity is proportional to the gap: for example, 0.1 m with a velocityScale of 20 gives
        // 2 m/s. The player body's velocity is then added so the weapon keeps up while the player
        // moves.
        rb.velocity = difference * velocityScale;
        rb.velocity += playerRb.velocity;
    }

    public void FollowSecondHand()
    {
        // Squares the aim error plus 0.71, multiplies the integers from 1 up to that power, and
        // subtracts 0.886. For example, a magnitude of 0.3 gives a power of 1.0201, a product of 1
        // and a result of 0.114.
        float CalculateForce(float crossMagnitude)
        {
            float power = Mathf.Pow(crossMagnitude + 0.71f, 2);
            float resFinal = 1;
            for (int i = 1; i <= power; i++)
            {
                resFinal *= i;
            }
            resFinal -= .886f;
            return resFinal;
        }

        Logger.Log("In FollowSecondHand");

        if (firstHandGrab != null)
        {
            firstHandGrab.trackRotation = false;
        }

        // The weapon's up direction is steered toward the average of both hands' up vectors.
        Vector3 desiredUp = (firstHand.selectingInteractor.transform.up + secondHand.selectingInteractor.transform.up) / 2;

        Vector3 desiredAim = secondHand.transform.position - transform.position;
        // The aim vector toward the fore grip is capped at 0.5, so the cross product below has a
        // magnitude of at most 0.5.
        desiredAim = Vector3.ClampMagnitude(desiredAim, .5f);

        // The cross products give rotation axes whose lengths grow with the angle between the
        // current and the wanted direction.
        Vector3 deltaAim = Vector3.Cross(transform.forward, desiredAim);
        Vector3 deltaUp = Vector3.Cross(desiredUp, -transform.up);

        float forceMultipler = CalculateForce(deltaAim.magnitude);

        float finalForce = lerpForce * forceMultipler;
        float secondaryForce = lerpForce * deltaUp.magnitude;

        rb.AddTorque(deltaAim * finalForce, ForceMode.VelocityChange);
        rb.AddTorque(deltaUp * (secondaryForce/40f));

        // Stop any previous movement
        rb.angularVelocity = Vector3.zero;



    }

    public void SecondHandActivated()
    {
        if (firstHand.isSelected)
        {
            secondHandActive = true;
            // Parenting the fore grip to the weapon makes it move with the body. This is only
            // accepted while the first hand holds the weapon.
            secondHand.transform.SetParent(transform);
        }
    }

    public void SecondHandDeactivated()
    {
        rb.isKinematic = false;
        secondHand.transform.localPosition = secondHandOrigin.localPosition;
        secondHandActive = false;

        if (firstHandGrab != null)
        {
            firstHandGrab.trackRotation = true;
        }
        model.transform.localPosition = Vector3.zero;

    }

    public void FirstHandActivated()
    {
        model.transform.localPosition = Vector3.zero;

        firsthandActive = true;
        playerRb = firstHand.selectingInteractor.transform.root.GetComponent<Rigidbody>();
        storedFirstHandPos = firstHand.selectingInteractor.transform.position;
    }

    public void FirstHandDeactivated()
    {
        firsthandActive = false;
        rb.isKinematic = false;
        if (secondHandActive)
        {
            // Shifts the model by the negative fore-grip offset while the weapon pivots on the
            // second hand.
            model.transform.localPosition = -secondHandOrigin.localPosition;
        }
    }

    public void PivotOnSecondHand()
    {

        // Kinematic mode stops physics from moving the body while the rear grab point is placed on
        // the fore grip.
        rb.isKinematic = true;
        firstHand.gameObject.transform.position = secondHand.transform.position;
        firstHand.gameObject.transform.rotation = secondHand.transform.rotation;

    }

    public void ParentToInteractor()
    {
        transform.SetParent(firstHand.selectingInteractor.transform.root);
    }

    public void Unparent()
    {
        transform.SetParent(null);
    }


}
