/*
 * Adds a safety to an open-bolt receiver that limits how far the bolt can travel while a selector
 * is on Safe. Awake finds the receiver, bolt and selectors and reflects the bolt's private fields.
 * Start records the bolt's original travel limits and builds two runtime stop transforms. Update
 * watches for safety changes and calls ApplySafetyState on each change, then re-applies the active
 * mode every frame. LateUpdate snaps the bolt's Z back after the bolt has moved that frame, so the
 * clamp wins over the bolt's own motion.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using FistVR;

public class AdvanceOpenBoltSafety : MonoBehaviour
{
	[Tooltip("The OpenBoltReceiver firearm component.")]
	public OpenBoltReceiver Receiver;

	[Tooltip("The OpenBoltReceiverBolt component governing bolt physics.")]
	public OpenBoltReceiverBolt Bolt;

	[Tooltip("Transform marking the rearward travel limit when safety is on and bolt is forward (AK peek slot).")]
	public Transform Point_Bolt_SafetyLock;

	[Tooltip("Audio played when the bolt hits the safety lock stop while being racked.")]
	public AudioEvent BoltHitSafetyAudio;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	[Tooltip("List of secondary selector switches. If left empty, will auto-populate from children.")]
	public List<OpenBoltSecondarySelectorSwitch> SecondarySelectors = new List<OpenBoltSecondarySelectorSwitch>();

	/// <summary>
	/// Handles to the bolt's private fields, filled in Awake; the two charging-handle fields are
	/// optional and are null-checked where they are used.
	/// </summary>
	private FieldInfo m_fieldBoltZRear;
	private FieldInfo m_fieldBoltZForward;
	private FieldInfo m_fieldBoltZLock;
	private FieldInfo m_fieldBoltZCurrent;
	private FieldInfo m_fieldCurBoltSpeed;
	private FieldInfo m_fieldDoesFiringPinStrike;
	private FieldInfo m_fieldIsChargingHandleHeld;
	private FieldInfo m_fieldChargingHandleLerp;

	private float m_originalRearZ;
	private float m_originalForwardZ;
	private float m_originalLockZ;
	/// <summary>
	/// Bolt-local Z of the forward-safety stop; bolt Z falls as the bolt moves rearward, so values
	/// below this are behind the stop.
	/// </summary>
	private float m_safetyLockZ;
	/// <summary>
	/// Charging-handle lerp (0 = forward, 1 = rear) that matches m_safetyLockZ; it caps how far the
	/// handle can be pulled while on safe.
	/// </summary>
	private float m_maxSafeHandleLerp;
	private bool m_originalHasTriggerButton;
	private Transform m_originalPointBoltRear;
	private Transform m_runtimeSafetyStopPoint;
	private Transform m_runtimeLockedStopPoint;

	private bool m_isInitialized = false;
	private bool m_wasOnSafe = false;
	/// <summary>
	/// True when the safety was engaged with the bolt at or behind the sear lock, so the bolt is
	/// held at the lock Z rather than at the forward stop.
	/// </summary>
	private bool m_isLockedAtRear = false;
	private bool m_hasPlayedStopAudio = false;

	private void Awake()
	{
		if (Receiver == null)
			Receiver = GetComponent<OpenBoltReceiver>();

		if (Bolt == null)
			Bolt = GetComponentInChildren<OpenBoltReceiverBolt>();

		if (Receiver == null)
		{
			Debug.LogError("[AdvanceOpenBoltSafety] Mandatory OpenBoltReceiver reference is missing on " + gameObject.name);
			enabled = false;
			return;
		}

		if (Bolt == null)
		{
			Debug.LogError("[AdvanceOpenBoltSafety] Mandatory OpenBoltReceiverBolt reference is missing on " + gameObject.name);
			enabled = false;
			return;
		}

		if (Point_Bolt_SafetyLock == null)
		{
			Debug.LogError("[AdvanceOpenBoltSafety] Mandatory Point_Bolt_SafetyLock Transform reference is missing on " + gameObject.name);
			enabled = false;
			return;
		}

		if (SecondarySelectors == null)
			SecondarySelectors = new List<OpenBoltSecondarySelectorSwitch>();

		// Children are only scanned when nothing was assigned in the Inspector; inactive children
		// are included.
		if (SecondarySelectors.Count == 0)
		{
			OpenBoltSecondarySelectorSwitch[] foundSelectors = GetComponentsInChildren<OpenBoltSecondarySelectorSwitch>(true);
			for (int i = 0; i < foundSelectors.Length; i++)
			{
				if (foundSelectors[i] != null)
					SecondarySelectors.Add(foundSelectors[i]);
			}
		}

		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
		Type boltType = typeof(OpenBoltReceiverBolt);
		m_fieldBoltZRear = boltType.GetField("m_boltZ_rear", flags);
		m_fieldBoltZForward = boltType.GetField("m_boltZ_forward", flags);
		m_fieldBoltZLock = boltType.GetField("m_boltZ_lock", flags);
		m_fieldBoltZCurrent = boltType.GetField("m_boltZ_current", flags);
		m_fieldCurBoltSpeed = boltType.GetField("m_curBoltSpeed", flags);
		m_fieldDoesFiringPinStrike = boltType.GetField("m_doesFiringPinStrikeOnArrivalAtFore", flags);
		m_fieldIsChargingHandleHeld = boltType.GetField("m_isChargingHandleHeld", flags);
		m_fieldChargingHandleLerp = boltType.GetField("m_chargingHandleLerp", flags);

		// The charging-handle fields are left out of this check, so the component still runs
		// without them and just skips the handle clamps.
		if (m_fieldBoltZRear == null || m_fieldBoltZForward == null || m_fieldBoltZLock == null || 
			m_fieldBoltZCurrent == null || m_fieldCurBoltSpeed == null || m_fieldDoesFiringPinStrike == null)
		{
			Debug.LogError("[AdvanceOpenBoltSafety] Failed to reflect internal fields from OpenBoltReceiverBolt.");
			enabled = false;
		}
	}

	private void Start()
	{
		if (!enabled)
			return;

		// These reads come after Awake so the bolt has had time to set up its Z limits; they are
		// the values restored or enforced later.
		m_originalRearZ = (float)m_fieldBoltZRear.GetValue(Bolt);
		m_originalForwardZ = (float)m_fieldBoltZForward.GetValue(Bolt);
		m_originalLockZ = (float)m_fieldBoltZLock.GetValue(Bolt);
		m_originalPointBoltRear = Bolt.Point_Bolt_Rear;
		m_originalHasTriggerButton = Receiver.HasTriggerButton;

		// The marker is converted into the bolt parent's local space, which is the space the
		// bolt's Z values use.
		Transform parent = Bolt.transform.parent;
		if (parent != null)
			m_safetyLockZ = parent.InverseTransformPoint(Point_Bolt_SafetyLock.position).z;
		else
			m_safetyLockZ = Point_Bolt_SafetyLock.localPosition.z;

		// The clamp keeps the stop between the sear lock and full forward. For example, with
		// forward 0, lock -0.15 and rear -0.2, the stop must lie in [-0.148, 0]; a marker at -0.05
		// stays there and gives a handle lerp of 0.25.
		m_safetyLockZ = Mathf.Clamp(m_safetyLockZ, m_originalLockZ + 0.002f, m_originalForwardZ);
		m_maxSafeHandleLerp = Mathf.InverseLerp(m_originalForwardZ, m_originalRearZ, m_safetyLockZ);

		// The stop points sit under the same parent as the original rear point, on the line from
		// the forward point to the rear point, at the computed lerp. Swapping them into
		// Point_Bolt_Rear shortens the bolt's rearward travel.
		GameObject safetyStop = new GameObject("RuntimeSafetyStopPoint");
		safetyStop.transform.SetParent(m_originalPointBoltRear.parent);
		safetyStop.transform.position = Vector3.Lerp(Bolt.Point_Bolt_Forward.position, m_originalPointBoltRear.position, m_maxSafeHandleLerp);
		safetyStop.transform.rotation = m_originalPointBoltRear.rotation;
		m_runtimeSafetyStopPoint = safetyStop.transform;

		float lockLerp = Mathf.InverseLerp(m_originalForwardZ, m_originalRearZ, m_originalLockZ);
		GameObject lockedStop = new GameObject("RuntimeLockedStopPoint");
		lockedStop.transform.SetParent(m_originalPointBoltRear.parent);
		lockedStop.transform.position = Vector3.Lerp(Bolt.Point_Bolt_Forward.position, m_originalPointBoltRear.position, lockLerp);
		lockedStop.transform.rotation = m_originalPointBoltRear.rotation;
		m_runtimeLockedStopPoint = lockedStop.transform;

		// This is set before ApplySafetyState so that Update and LateUpdate start enforcing from
		// the first frame.
		m_isInitialized = true;

		bool isCurrentlyOnSafe = IsOnSafe();
		m_wasOnSafe = isCurrentlyOnSafe;
		ApplySafetyState(isCurrentlyOnSafe);

		if (EnableDebugLogging)
			Debug.Log("[AdvanceOpenBoltSafety] Initialized. Rear: " + m_originalRearZ + " | Lock: " + m_originalLockZ + " | Fore: " + m_originalForwardZ + " | SafetyLock: " + m_safetyLockZ + " | SecondaryCount: " + SecondarySelectors.Count);
	}

	private void OnDestroy()
	{
		if (m_runtimeSafetyStopPoint != null)
			Destroy(m_runtimeSafetyStopPoint.gameObject);
		if (m_runtimeLockedStopPoint != null)
			Destroy(m_runtimeLockedStopPoint.gameObject);
	}

	private void Update()
	{
		if (!m_isInitialized)
			return;

		bool isOnSafe = IsOnSafe();
		// State is only re-applied when the safety changes, so the locked/forward choice is made
		// once per engagement.
		if (isOnSafe != m_wasOnSafe)
		{
			m_wasOnSafe = isOnSafe;
			ApplySafetyState(isOnSafe);
		}

		// The per-frame calls re-apply the trigger, firing-pin and rear-point overrides in case
		// the receiver or bolt resets them.
		if (isOnSafe)
		{
			if (m_isLockedAtRear)
				UpdateLockedRearward();
			else
				UpdateForwardSafetyStop();
		}
	}

	/// <summary>
	/// LateUpdate runs after the bolt's Update, so any rearward travel the bolt made this frame is
	/// undone before rendering.
	/// </summary>
	private void LateUpdate()
	{
		if (!m_isInitialized || !m_wasOnSafe)
			return;

		if (m_isLockedAtRear)
		{
			float currentZ = (float)m_fieldBoltZCurrent.GetValue(Bolt);
			if (Mathf.Abs(currentZ - m_originalLockZ) > 0.0001f)
			{
				m_fieldBoltZCurrent.SetValue(Bolt, m_originalLockZ);
				m_fieldCurBoltSpeed.SetValue(Bolt, 0f);
				Vector3 localPos = Bolt.transform.localPosition;
				Bolt.transform.localPosition = new Vector3(localPos.x, localPos.y, m_originalLockZ);
			}
		}
		else
		{
			float currentZ = (float)m_fieldBoltZCurrent.GetValue(Bolt);
			// Only rearward overshoot is corrected; the bolt is still free to move forward of the
			// stop.
			if (currentZ < m_safetyLockZ)
			{
				m_fieldBoltZCurrent.SetValue(Bolt, m_safetyLockZ);
				m_fieldCurBoltSpeed.SetValue(Bolt, 0f);
				Vector3 localPos = Bolt.transform.localPosition;
				Bolt.transform.localPosition = new Vector3(localPos.x, localPos.y, m_safetyLockZ);
			}
		}
	}

	/// <summary>
	/// Safe if the main selector or any secondary selector is on a Safe mode. An out-of-range index
	/// or a null mode counts as not safe.
	/// </summary>
	private bool IsOnSafe()
	{
		if (Receiver != null && Receiver.FireSelector_Modes != null)
		{
			int index = Receiver.FireSelectorModeIndex;
			if (index >= 0 && index < Receiver.FireSelector_Modes.Length)
			{
				OpenBoltReceiver.FireSelectorMode mode = Receiver.FireSelector_Modes[index];
				if (mode != null && mode.ModeType == OpenBoltReceiver.FireSelectorModeType.Safe)
					return true;
			}
		}

		if (SecondarySelectors != null)
		{
			for (int i = 0; i < SecondarySelectors.Count; i++)
			{
				OpenBoltSecondarySelectorSwitch selector = SecondarySelectors[i];
				if (selector != null && selector.Modes != null)
				{
					int index = selector.CurModeIndex;
					if (index >= 0 && index < selector.Modes.Length)
					{
						OpenBoltReceiver.FireSelectorMode mode = selector.Modes[index];
						if (mode != null && mode.ModeType == OpenBoltReceiver.FireSelectorModeType.Safe)
							return true;
					}
				}
			}
		}

		return false;
	}

	private void ApplySafetyState(bool isSafe)
	{
		if (isSafe)
		{
			Receiver.HasTriggerButton = false;
			m_fieldDoesFiringPinStrike.SetValue(Bolt, false);

			float currentZ = (float)m_fieldBoltZCurrent.GetValue(Bolt);
			// The comparison relies on the BoltPos enum order, so Locked or any later value counts
			// as locked back. Z within 0.001 of the lock also counts, which catches a bolt resting
			// on the sear.
			if (Bolt.CurPos >= OpenBoltReceiverBolt.BoltPos.Locked || currentZ <= m_originalLockZ + 0.001f)
			{
				m_isLockedAtRear = true;
				Receiver.EngageSeer();
				Bolt.Point_Bolt_Rear = m_runtimeLockedStopPoint;

				// This is true for any difference from the lock Z; the bolt is then snapped
				// exactly to the lock and its speed and position flags are set to Locked.
				if (currentZ < m_originalLockZ || currentZ > m_originalLockZ)
				{
					m_fieldBoltZCurrent.SetValue(Bolt, m_originalLockZ);
					m_fieldCurBoltSpeed.SetValue(Bolt, 0f);
					Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Locked;
					Bolt.LastPos = OpenBoltReceiverBolt.BoltPos.Locked;
					Vector3 localPos = Bolt.transform.localPosition;
					Bolt.transform.localPosition = new Vector3(localPos.x, localPos.y, m_originalLockZ);
				}

				if (EnableDebugLogging)
					Debug.Log("[AdvanceOpenBoltSafety] Safety engaged with bolt locked back. Firing pin and trigger disabled, sear engaged.");
			}
			else
			{
				m_isLockedAtRear = false;
				Bolt.Point_Bolt_Rear = m_runtimeSafetyStopPoint;

				if (EnableDebugLogging)
					Debug.Log("[AdvanceOpenBoltSafety] Safety engaged with bolt forward. Firing pin and trigger disabled, Point_Bolt_Rear clamped.");
			}
		}
		else
		{
			// Leaving safe from the locked state re-engages the sear and parks the bolt at the
			// lock Z, so turning the safety off does not release it forward.
			if (m_isLockedAtRear)
			{
				Receiver.EngageSeer();
				m_fieldBoltZCurrent.SetValue(Bolt, m_originalLockZ);
				m_fieldCurBoltSpeed.SetValue(Bolt, 0f);
				Vector3 localPos = Bolt.transform.localPosition;
				Bolt.transform.localPosition = new Vector3(localPos.x, localPos.y, m_originalLockZ);
			}

			m_isLockedAtRear = false;
			m_hasPlayedStopAudio = false;
			Receiver.HasTriggerButton = m_originalHasTriggerButton;
			Bolt.Point_Bolt_Rear = m_originalPointBoltRear;
			// The firing pin is set back to true rather than to a saved original value.
			m_fieldDoesFiringPinStrike.SetValue(Bolt, true);

			if (EnableDebugLogging)
				Debug.Log("[AdvanceOpenBoltSafety] Safety disengaged. Full bolt travel, trigger, and firing pin restored.");
		}
	}

	/// <summary>
	/// Holds the bolt at the sear lock each frame. If the charging handle is held, its lerp is
	/// pinned to the lock position so it cannot drag the bolt away.
	/// </summary>
	private void UpdateLockedRearward()
	{
		Receiver.HasTriggerButton = false;
		Receiver.EngageSeer();
		m_fieldDoesFiringPinStrike.SetValue(Bolt, false);
		Bolt.Point_Bolt_Rear = m_runtimeLockedStopPoint;

		if (m_fieldIsChargingHandleHeld != null && m_fieldChargingHandleLerp != null)
		{
			bool isHeld = (bool)m_fieldIsChargingHandleHeld.GetValue(Bolt);
			if (isHeld)
			{
				float lockLerp = Mathf.InverseLerp(m_originalForwardZ, m_originalRearZ, m_originalLockZ);
				m_fieldChargingHandleLerp.SetValue(Bolt, lockLerp);
			}
		}

		float currentZ = (float)m_fieldBoltZCurrent.GetValue(Bolt);
		if (Mathf.Abs(currentZ - m_originalLockZ) > 0.0001f)
		{
			m_fieldBoltZCurrent.SetValue(Bolt, m_originalLockZ);
			m_fieldCurBoltSpeed.SetValue(Bolt, 0f);
			Vector3 localPos = Bolt.transform.localPosition;
			Bolt.transform.localPosition = new Vector3(localPos.x, localPos.y, m_originalLockZ);
		}
	}

	/// <summary>
	/// Keeps the bolt forward of the safety stop and caps a held charging handle at
	/// m_maxSafeHandleLerp.
	/// </summary>
	private void UpdateForwardSafetyStop()
	{
		Receiver.HasTriggerButton = false;
		m_fieldDoesFiringPinStrike.SetValue(Bolt, false);
		Bolt.Point_Bolt_Rear = m_runtimeSafetyStopPoint;

		if (m_fieldIsChargingHandleHeld != null && m_fieldChargingHandleLerp != null)
		{
			bool isHeld = (bool)m_fieldIsChargingHandleHeld.GetValue(Bolt);
			if (isHeld)
			{
				float currentLerp = (float)m_fieldChargingHandleLerp.GetValue(Bolt);
				if (currentLerp > m_maxSafeHandleLerp)
					m_fieldChargingHandleLerp.SetValue(Bolt, m_maxSafeHandleLerp);
			}
		}

		float currentZ = (float)m_fieldBoltZCurrent.GetValue(Bolt);
		// The stop sound plays once per contact: when Bolt.IsHeld and Z is within 0.001 of the
		// stop. It only re-arms once the bolt is at least 0.002 away, so small jitter near the
		// stop does not replay it.
		if (Bolt.IsHeld && Mathf.Abs(currentZ - m_safetyLockZ) < 0.001f)
		{
			if (!m_hasPlayedStopAudio)
			{
				if (BoltHitSafetyAudio != null)
					FistVR.SM.PlayGenericSound(BoltHitSafetyAudio, Bolt.transform.position);
				
				if (EnableDebugLogging)
					Debug.Log("[AdvanceOpenBoltSafety] Bolt hit safety stop.");
				m_hasPlayedStopAudio = true;
			}
		}
		else if (Mathf.Abs(currentZ - m_safetyLockZ) >= 0.002f)
		{
			m_hasPlayedStopAudio = false;
		}
	}
}
