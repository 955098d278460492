/*
 * A track checkpoint laid across the road that reports cars driving through it. Setup places three
 * smoke instances and two quads and sizes the box collider across both road halves. A child
 * TriggerRedirect forwards trigger entries, which become OnCarEnterEvent with the RacerCar found
 * in the collider's parents. Checkpoints sort by distanceFromStart and shift when the world origin
 * moves.
 */
using System;
using UnityEngine;

/// <summary>
/// Script for Checkpoint prefab
/// </summary>
public sealed class Checkpoint : FloatingObject, IComparable<Checkpoint> {
    /********************************************************************/
    public event Action<Checkpoint, RacerCar> OnCarEnterEvent;

    /********************************************************************/
    public float distanceFromStart { get; set; }
    public int   index { get; set; }

    /********************************************************************/
    public void SetWidth(float width) {
        // Only the X scale changes. Y and Z are reset to 1.
        transform.localScale = new Vector3(width, 1f, 1f);
    }
    
    public void Setup(float leftWidth, float leftCenterOffset, float rightWidth, float rightCenterOffset, bool isFinish) {
        // The finish line and ordinary checkpoints differ only in which smoke prefab is spawned.
        GameObject prefab = isFinish ? m_finishlineSmoke : m_checkpointSmoke;

        GameObject leftSmoke  = Instantiate(prefab);
        GameObject centerSmoke = Instantiate(prefab);
        GameObject rightSmoke = Instantiate(prefab);

        leftSmoke.transform.SetParent(transform);
        centerSmoke.transform.SetParent(transform);
        rightSmoke.transform.SetParent(transform);

        // Outer smoke goes at the far edge of each half: the centre offset minus or plus half its
        // width. Example: left offset -3 with width 4 puts it at -5.
        leftSmoke.transform.localPosition = new Vector3(leftCenterOffset - leftWidth * 0.5f, 0f, 0f);
        centerSmoke.transform.localPosition = new Vector3(0, 0f, 0f);
        rightSmoke.transform.localPosition = new Vector3(rightCenterOffset + rightWidth * 0.5f, 0f, 0f);   

        // Quads are offset along local Z and scaled by m_width and by their half's width.
        m_leftQuad.localPosition = new Vector3(0, 0f, leftCenterOffset);
        m_rightQuad.localPosition = new Vector3(0, 0f, rightCenterOffset);

        m_leftQuad.localScale = new Vector3(m_width, leftWidth, 1f);
        m_rightQuad.localScale = new Vector3(m_width, rightWidth, 1f);
        
        // Only the Z size changes. Example: offsets -3 and 3 with widths 4 and 4 give 6 + 8 = 14.
        float totalBoxColliderWidth = rightCenterOffset - leftCenterOffset + (leftWidth + rightWidth);        
        m_boxCollider.size = new Vector3(m_boxCollider.size.x, m_boxCollider.size.y, totalBoxColliderWidth);
    }

    /********************************************************************/
    public int CompareTo(Checkpoint other) {
        // A null other sorts before every checkpoint.
        if(other == null) {
            return 1;
        }
        return distanceFromStart.CompareTo(other.distanceFromStart);
    }

    /********************************************************************/
    public override void OnChangeWorldOrigin(Vector3 originOffset) {
        // Subtracting the offset keeps the checkpoint fixed relative to the shifted world.
        transform.position -= originOffset;
    }

    /********************************************************************/
    void Awake() {
        // Without a child redirect, OnCarEnterEvent is never raised.
        m_redirect = GetComponentInChildren<TriggerRedirect>();
        if(m_redirect) {
            m_redirect.OnTriggerEnterEvent += OnTriggerEnterEventHandler;
        }
    }

    void OnDestroy() {
        if(m_redirect) {
            m_redirect.OnTriggerEnterEvent -= OnTriggerEnterEventHandler;
        }
    }

    void OnTriggerEnterEventHandler(Collider c) {
        // Skips the parent search when nobody listens. Colliders with no RacerCar above them are
        // ignored.
        if(OnCarEnterEvent != null) {
            RacerCar racerCar = c.GetComponentInParent<RacerCar>();
            if(racerCar) {
                OnCarEnterEvent(this, racerCar);
            }
        }
    }

    /********************************************************************/
    [SerializeField] GameObject m_checkpointSmoke;
    [SerializeField] GameObject m_finishlineSmoke;

    [SerializeField] float      m_width;
    [SerializeField] Transform  m_leftQuad;
    [SerializeField] Transform  m_rightQuad;

    [SerializeField] BoxCollider m_boxCollider;

    TriggerRedirect             m_redirect;
}
