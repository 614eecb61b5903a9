/*
 * A single clickable word of a clue phrase that turns hover and click into state changes on the
 * parent DoodlePhraseController. SetState maps -1, 0 and 1 to a disabled, default or highlighted
 * text colour, fading one colour coroutine at a time. Start waits 0.5 seconds for the phrase text
 * before sizing the box collider to the RectTransform.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Dollhouse
{
	public class CluePartController : MonoBehaviour
	{
		private DoodlePhraseController controller;

		private Color defaultColor = Color.white;
		private Color highlightColor = new Color(0.66666f, 0.06666f, 0.06666f, 1f);
		private Color disabledColor = new Color(0f, 0f, 0f, 0f);

		private ParticleSystem particles;
		private DollhouseAPI _api;

		/// <summary>
		/// Only one colour fade runs at a time; SetColor stops the previous one.
		/// </summary>
		private IEnumerator _colorIEnu;

		private IEnumerator Start()
		{
			if (_api == null)
			{
				_api = Singleton<DollhouseAPI>.Instance;
			}

			controller = GetComponentInParent<DoodlePhraseController>();

			particles = GetComponentInChildren<ParticleSystem>();

			yield return new WaitForSeconds(0.5f); // wait the controller load the text, ( doodle controller waits 0.5s to setup the clue text)

			var clickCollider = GetComponent<BoxCollider>();
			clickCollider.size = new Vector3(GetComponent<RectTransform>().sizeDelta.x, GetComponent<RectTransform>().sizeDelta.y, 0.1f);

			// Any fade started during the wait is stopped once the collider is sized.
			if (_colorIEnu != null)
			{
				StopCoroutine(_colorIEnu);
				_colorIEnu = null;
			}
		}

		public void SetState(int state)
		{
			// State -1 plays the particles, moves the word to the Default layer and fades it to
			// transparent over 1 second. States 1 and 0 fade over 0.1 seconds, and other values
			// are ignored.
			if (state == -1)
			{
				particles.Play();
				gameObject.layer = LayerMask.NameToLayer("Default");
				SetColor(disabledColor, 1);
			}
			else if (state == 1)
			{
				SetColor(highlightColor, -1);
			}
			else if (state == 0)
			{
				SetColor(defaultColor, -1);
			}
		}

		private void SetColor(Color target, float dur = -1f)
		{
			if (_colorIEnu != null)
			{
				StopCoroutine(_colorIEnu);
			}

			_colorIEnu = _SetColor(target, dur);

			StartCoroutine(_colorIEnu);
		}

		private IEnumerator _SetColor(Color target, float dur)
		{
			TextMeshPro tmp = GetComponent<TextMeshPro>();
			var startColor = tmp.color;
			// -1 means the default duration of 0.1 seconds.
			float duration = dur == -1 ? 0.1f : dur;

			float timer = Time.time + duration;
			while (timer >= Time.time)
			{
				// (Time.time + duration) - timer equals the time elapsed since the start, so t
				// rises from 0 to 1. Color.Lerp clamps any overshoot.
				tmp.color = Color.Lerp(startColor, target, ((Time.time + duration) - timer) / duration);
				yield return new WaitForEndOfFrame();
			}

			tmp.color = target;

			_colorIEnu = null;
		}

		public void Focus()
		{
			// Hover changes are ignored once the phrase has been clicked.
			if (controller.Clicked)
			{
				return;
			}

			controller.SetState(1, null); // highlight

			_api.UI.hudDisplay.ShowMessageHint("clue");
		}

		public void Unfocus()
		{
			if (controller.Clicked)
			{
				return;
			}

			controller.SetState(0, null); // default

			_api.UI.hudDisplay.HideMessageHintLine();
		}

		public void Interact(BoltEntity playerEntity)
		{
			// only the owner of the player will do the logic interactions
			if (!playerEntity.isOwner)
			{
				return;
			}

			if (controller.Clicked)
			{
				return;
			}

			controller.SetState(-1, playerEntity); // disabled

			_api.tutorialManager.PlayTargetInteractMessage("clue");
			_api.UI.hudDisplay.HideMessageHintLine();

			// Only in single player is the pickup at index 2 marked as collected.
			if(_api.gameManager.IsSinglePlayer) // legacy, we don't have the key in multiplayer levels
			{
				_api.saveWrapper.pickupsCollected[2] = true;
			}
		}
	}
}
