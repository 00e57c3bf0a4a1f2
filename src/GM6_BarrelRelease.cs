/*
 * Acts as a single-press button that asks GM6_MainControl to release the barrel from storage.
 * Either a simple interaction or a grab calls EngageRelease, which ends the grab immediately. The
 * button mesh is shown pressed until a DepressDuration countdown in FVRUpdate expires.
 */
using UnityEngine;
using FistVR;

public class GM6_BarrelRelease : FVRInteractiveObject
{
    [Tooltip("Reference to the central GM6 controller.")]
    public GM6_MainControl Controller;

    [Tooltip("Optional visual mesh transform for button depression.")]
    public Transform ButtonMesh;

    [Tooltip("Local position of the button mesh when unpressed.")]
    public Vector3 UnpressedLocalPos;

    [Tooltip("Local position of the button mesh when pressed.")]
    public Vector3 PressedLocalPos;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Duration in seconds the button stays visually depressed.")]
    public float DepressDuration = 0.15f;

    private bool m_isDepressed = false;
    private float m_depressTimer = 0f;

    public override void Awake()
    {
        base.Awake();

        if (ButtonMesh != null)
        {
            // The mesh starts in its unpressed position.
            ButtonMesh.localPosition = UnpressedLocalPos;
        }
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        EngageRelease();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        EngageRelease();
    }

    private void EngageRelease()
    {
        if (Controller != null)
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[GM6_BarrelRelease] Release button engaged.");
            }

            Controller.ReleaseBarrelStorage();
        }

        // Each press restarts the timer, so repeated presses keep the mesh down. With the default,
        // it lifts 0.15 s after the last press.
        m_isDepressed = true;
        m_depressTimer = DepressDuration;

        if (ButtonMesh != null)
        {
            ButtonMesh.localPosition = PressedLocalPos;
        }

        // Ending the grab at once means a held hand does not keep the button engaged.
        ForceBreakInteraction();
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (m_isDepressed)
        {
            // Counts down by frame time; once it reaches zero, the mesh returns and the flag stops
            // further counting.
            m_depressTimer -= Time.deltaTime;

            if (m_depressTimer <= 0f)
            {
                m_isDepressed = false;

                if (ButtonMesh != null)
                {
                    ButtonMesh.localPosition = UnpressedLocalPos;
                }
            }
        }
    }
}
