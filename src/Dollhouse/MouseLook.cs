/*
 * Turns look input into a yaw applied to the character and a pitch stored as the camera's target
 * rotation, then places the camera at the head plus an offset. Init must run first to seed the
 * stored rotations; each Look call adds to them.
 */
using System;
using UnityEngine;

namespace Dollhouse
{
	[Serializable]
	public  class MouseLook
	{
		public bool enabled = false;

		public float turningSpeed { get { return _speedR; } }
		float _speedR = 0;

		public float XSensitivity = 2f;
		public float YSensitivity = 2f;
		public bool clampVerticalRotation = true;
		public float MinimumX = -90F;
		public float MaximumX = 90F;
		public Vector3 offset = Vector3.zero;

		private Quaternion m_CharacterTargetRot;
		float targetRotation;
		private Quaternion m_CameraTargetRot;

		private Quaternion m_LookBackRot;

		/// <summary>
		/// The look-back rotation wins while its yaw is nonzero, so LookBack(0) returns to the
		/// camera pitch.
		/// </summary>
		public Quaternion headRotation { get { return Mathf.Abs(m_LookBackRot.eulerAngles.y) > 0 ? m_LookBackRot : m_CameraTargetRot; } }

		public void Init(Transform character, Transform camera)
		{
			m_CharacterTargetRot = character.localRotation;
			m_CameraTargetRot = camera.localRotation;

			// Pitch always starts at 60 degrees, whatever the camera's rotation was.
			targetRotation = 60f;
		}

		public void Look(Vector2 rot, Transform character, Transform camera, Transform head, Quaternion sway)
		{
			float yRot = rot.x * XSensitivity;
			float xRot = rot.y * YSensitivity;

			Quaternion oldRot = m_CharacterTargetRot;
			m_CharacterTargetRot *= Quaternion.Euler(0f, yRot, 0f);
			targetRotation += -xRot;

			if (clampVerticalRotation)
				targetRotation = Mathf.Clamp(targetRotation, MinimumX, MaximumX);

			// Only stored here; callers read it through headRotation.
			m_CameraTargetRot = Quaternion.Euler(targetRotation, 0f, 0f);

			// The angle turned is clamped to 0..1 and signed by the cross product's y. For
			// example, a 0.4 degree turn toward +X gives 0.4, and any turn of 1 degree or more
			// gives ±1.
			int turnsign = Vector3.Cross(oldRot * Vector3.forward, m_CharacterTargetRot * Vector3.forward).y > 0f ? 1 : -1;
			_speedR = Quaternion.Angle(oldRot, m_CharacterTargetRot);
			_speedR = Mathf.Clamp01(_speedR) * turnsign;

			// Sway is applied to the output only, so it never builds up in the stored yaw.
			character.localRotation = m_CharacterTargetRot * sway;
			camera.position = head.position + head.TransformDirection(this.offset);

		}

		public void LookBack(float direction)
		{
			m_LookBackRot = Quaternion.Euler(0, direction, 0);
		}
	}
}
