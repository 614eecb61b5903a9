/*
 * Drives a menu built from a target canvas, a background whose children scale vertically and a
 * foreground that fades. ShowEditorMenu and HideEditorMenu share one animation coroutine, and the
 * editorUIEnabled flag makes repeated calls do nothing. The Save and Exit buttons stage a delegate
 * that the confirmation box runs or discards. ToggleIntroduction grows and shrinks an introduction
 * panel relative to the height saved when the menu opened, and ClipSelected fills film-strip slots
 * from archive buttons. Each animation derives its starting point from the current alpha, scale or
 * height, so an interrupted animation resumes from where it stopped.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

public class EditorGUIController : MonoBehaviour {

	/// <summary>
	/// Parameterless action held in executeOrder until the confirmation box is confirmed or
	/// cancelled.
	/// </summary>
	private delegate void ExecuteOrder();


	[Header("Debug Section")]
	public bool StartUpMenu;

	//UI Canvas and Alpha controls
	public CanvasGroup targetUICanvas;

	public CanvasGroup foregroundUICanvas;
	/// <summary>
	/// The y scale of its children's RectTransforms is animated between 0 and 1, and child 0's
	/// scale is read as the current progress.
	/// </summary>
	public CanvasGroup backgroundUICanvas;

	/// <summary>
	/// Seconds for a full expand or collapse of the background; a partly scaled background takes
	/// the matching fraction.
	/// </summary>
	public float expandTimeMenu = 1.0f;
	public float collapseTimeMenu = 1.0f;

	public float fadeInTimeMenu = 1.0f;
	public float fadeOutTimeMenu = 1.0f;

	//For Block/Gate Switches
	private bool editorUIEnabled;

	//Execute Button Texts
	public Text chapterNumber;
	public Text chapterTitle;
	public Text timerUI;

	//Introduction Body Drop Down
	public RectTransform IntroductionBody;
	public float expandTimeIntro = 1.0f;
	public float collapseTimeIntro = 1.0f;

	/// <summary>
	/// Flipped when a toggle starts, not when its animation ends.
	/// </summary>
	private bool openIntroduction;

	/// <summary>
	/// Full panel height, captured each time the menu opens; both introduction animations scale
	/// against it.
	/// </summary>
	private Rect initialIntroductionBodyRect;

	//Save/Exit Button Confirmation Box
	public CanvasGroup confirmationBox;
	/// <summary>
	/// Cleared after every confirm or cancel, so a staged order runs at most once.
	/// </summary>
	private ExecuteOrder executeOrder;
	private IEnumerator confirmIEnu;

	//Film Strip Slider
	public Slider filmStripUI;
	public Image[] filmStripPos;

	/// <summary>
	/// Per slot, the archive index placed there or -1 for empty; it is rebuilt each time the menu
	/// opens, and ClipSelected indexes it, so the menu must be shown before clips are selected.
	/// </summary>
	private int[] filmStripValue;

	//ArchiveTest
	public Button[] archiveDisplayList;

	/// <summary>
	/// Only its length is read: it sets the collected count and whether the right page button is
	/// enabled.
	/// </summary>
	public int[] archiveClipNumberValues;

	public Text archiveCounterText;

	public Button archivePageTurnLeft;
	public Button archivePageTurnRight;

	private bool needPageButtons;

	// Use this for initialization
	void Start () {

		//Editor Stuff
		if(targetUICanvas != null){
			// Taking the canvas's starting interactable state means an already interactive canvas
			// counts as shown.
			editorUIEnabled = targetUICanvas.interactable;
		}
		
	}
	
	// Update is called once per frame
	void Update () {
		if(timerUI != null){
			timerUI.text = "DEADLINE: 00h 00m 00s"; //placeholder
		}

		if(StartUpMenu){
			StartUpMenu = false;
			ShowEditorMenu();
		}
	
	}

	public void EventTester(){
		Debug.Log("Ping!");
	}

	public void ShowEditorMenu(){
		if(!editorUIEnabled){
			editorUIEnabled = true;

			// Show and hide share this handle, so switching direction stops the other animation
			// partway through.
			if(menuGUIIEnu != null){
				StopCoroutine(menuGUIIEnu);
			}

			menuGUIIEnu = _ShowEditorMenu();
			StartCoroutine(menuGUIIEnu);
		}
	}

	public void HideEditorMenu(){
		if(editorUIEnabled){
			editorUIEnabled = false;

			if(menuGUIIEnu != null){
				StopCoroutine(menuGUIIEnu);
			}
			
			menuGUIIEnu = _HideEditorMenu();
			StartCoroutine(menuGUIIEnu);
		}
	}

	private IEnumerator menuGUIIEnu;

	IEnumerator _ShowEditorMenu(){

		if(targetUICanvas != null){

			//Setting Up the Chapter/Vessel Texts
			if(chapterNumber != null){
				chapterNumber.text = "CHAPTER 1";
			}
			if(chapterTitle != null){
				chapterTitle.text = "introduction";
			}
			if(timerUI != null){ //Placeholder
				timerUI.text = "DEADLINE: 00h 00m 00s";

			}
			if(IntroductionBody != null){
				// Saves the full height before collapsing the panel to zero, so the introduction
				// starts closed each time the menu opens.
				initialIntroductionBodyRect = IntroductionBody.rect;
				IntroductionBody.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
			}

			if(confirmationBox != null){
				confirmationBox.alpha = 0f;
				confirmationBox.interactable = false;
			}

			//FilmstripClear
			if(filmStripPos != null){
				filmStripValue = new int[filmStripPos.Length];
				for(int i = 0; i < filmStripValue.Length; i++){
					filmStripValue[i] = -1;
					if(filmStripPos[i] != null){
						filmStripPos[i].sprite = null;
					}


				}

			}

			if(filmStripUI != null){
				filmStripUI.value = 0f;
			}

			//Placeholder something with 15 or something
			needPageButtons = (archiveClipNumberValues.Length > 15)? true : false;

			if(archiveCounterText != null){
				archiveCounterText.text = archiveClipNumberValues.Length + "/15 collected";
			}

			//default buttons
			if(archivePageTurnLeft){ //Near one
				archivePageTurnLeft.interactable = false; //always false by default
			}
			if(archivePageTurnRight){ //Far right one
					archivePageTurnRight.interactable = needPageButtons; //disable button if you no need to use page turner.
			}
			

			targetUICanvas.alpha = 1f; //already Shown
			targetUICanvas.interactable = true;
			targetUICanvas.blocksRaycasts = true;
		

			//parent: background
			float timer = 0f;

			if(backgroundUICanvas != null){

				//assures visible
				backgroundUICanvas.alpha = 1f;

				//Expanding Blue Background
				Vector3 curSize = backgroundUICanvas.transform.GetChild(0).GetComponent<RectTransform>().localScale;
			
				// The timer starts from child 0's current y scale; a scale of 0.4 with a 1 second
				// expand starts at 0.4 s and needs 0.6 s more.
				timer = curSize.y * expandTimeMenu;

				// The foreground is hidden only when the background still has to expand, so an
				// already expanded background keeps the foreground's alpha.
				if(timer < expandTimeMenu && foregroundUICanvas != null){
					foregroundUICanvas.alpha = 0f;
				}

				while(timer < expandTimeMenu){
					timer += Time.deltaTime;
					// Min caps the last frame's overshoot at a scale of exactly 1.
					curSize.y = Mathf.Min(timer / expandTimeMenu, 1f);
					// Every child gets the same vector, including the x and z scale read from
					// child 0.
					for(int i = 0; i < backgroundUICanvas.transform.childCount; i++){
						backgroundUICanvas.transform.GetChild(i).GetComponent<RectTransform>().localScale = curSize;

					}

					yield return null;
				}

			}


			//foreground
			if(foregroundUICanvas != null){
				// The fade resumes from the current alpha; alpha 0.5 with a 1 second fade-in
				// starts the timer at 0.5 s.
				timer = fadeInTimeMenu * foregroundUICanvas.alpha;

				if(timer < fadeInTimeMenu){
					
					while(timer < fadeInTimeMenu){
						timer += Time.deltaTime;
						foregroundUICanvas.alpha = Mathf.Min(timer / fadeInTimeMenu, 1f);


						yield return null;
					}
				}
			}

		}

		menuGUIIEnu = null;

	}

	IEnumerator _HideEditorMenu(){
		if(targetUICanvas != null){

			float timer;

			//foreground
			if(foregroundUICanvas != null){

				//FadeOut
				timer = fadeOutTimeMenu * foregroundUICanvas.alpha;

				while(timer > 0f){
					timer -= Time.deltaTime;
					foregroundUICanvas.alpha = Mathf.Max(timer / fadeOutTimeMenu, 0f);


					yield return null;
				}
				
			}
			
			//background
			if(backgroundUICanvas != null){

				//Collapsing Blue Background
				Vector3 curSize = backgroundUICanvas.transform.GetChild(0).GetComponent<RectTransform>().localScale;
				
				// The collapse resumes from child 0's current y scale, the same way the expand
				// does.
				timer = collapseTimeMenu * curSize.y;
				

				while(timer > 0f){
					timer -= Time.deltaTime;
					curSize.y = Mathf.Max(timer / collapseTimeMenu, 0f);
					for(int i = 0; i < backgroundUICanvas.transform.childCount; i++){
						backgroundUICanvas.transform.GetChild(i).GetComponent<RectTransform>().localScale = curSize;
						
					}
					
					yield return null;
				}

			}
			
			//assures will not show
			targetUICanvas.alpha = 0f;
			// Interaction and raycasts are switched off only after both animations finish, so the
			// menu stays clickable while it closes.
			targetUICanvas.interactable = false;
			targetUICanvas.blocksRaycasts = false;

			if(IntroductionBody != null){
				// Restoring the saved height lets the next show capture the full height again.
				IntroductionBody.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialIntroductionBodyRect.height);
			}
			if(introductionIEnu != null){
				StopCoroutine(introductionIEnu);
				introductionIEnu = null;
			}
		}

		menuGUIIEnu = null;
	}

	//Save/Exit Button Confirm GUI
	public void SaveButtonClick(){
		ConfirmOrder(SaveOrder);
		

	}

	private void SaveOrder(){
		Debug.Log("Save");
		HideEditorMenu();
		executeOrder = null;
	}

	public void ExitButtonClick(){
		ConfirmOrder(ExitOrder);
		
	}

	private void ExitOrder(){
		HideEditorMenu();
		executeOrder = null;
	}

	/// <summary>
	/// A null order or a missing box leaves any earlier staged order in place and shows nothing.
	/// </summary>
	private void ConfirmOrder(ExecuteOrder order){
		if(order != null && confirmationBox != null){

			//Set ExecuteOrder
			executeOrder = order;

			//Show confirmation GUI thingy at end
			confirmationBox.alpha = 1f;
			confirmationBox.interactable = true;

		}
	}

	public void ConfirmButtonClick(){

		//InvokeExecuteOrder
		if(executeOrder != null){
			// The order runs before the box is hidden; Save and Exit both start the menu's hide
			// animation.
			executeOrder();
		}

		executeOrder = null;

		confirmationBox.alpha = 0f;
		confirmationBox.interactable = false;

	}
	/// <summary>
	/// Discards the staged order without running it.
	/// </summary>
	public void CancelButtonClick(){

		executeOrder = null;

		confirmationBox.alpha = 0f;
		confirmationBox.interactable = false;
	
	}

	//Introduction Drop Down GUI
	public void ToggleIntroduction(){

		if(IntroductionBody != null){

			if(introductionIEnu != null){
				StopCoroutine(introductionIEnu);
			}
			

			// The new coroutine starts from the panel's current height, so toggling partway
			// through reverses smoothly.
			if(openIntroduction){
				introductionIEnu = _HideIntroduction();
				openIntroduction = false;
			} else {
				introductionIEnu = _ShowIntroduction();
				openIntroduction = true;
			}

			StartCoroutine(introductionIEnu);
		}

	}

	private IEnumerator introductionIEnu;

	IEnumerator _ShowIntroduction(){


		// The timer starts at the fraction of full height already showing; a half-height panel
		// with a 1 second expand starts at 0.5 s.
		float timer = expandTimeIntro * IntroductionBody.rect.height / initialIntroductionBodyRect.height;
		while(timer < expandTimeIntro){
			timer += Time.deltaTime;

			IntroductionBody.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical
			                                           , initialIntroductionBodyRect.height * timer / expandTimeIntro);

			yield return null;
		}
		

		// Sets exactly the saved height, since the last step can overshoot it.
		IntroductionBody.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialIntroductionBodyRect.height);

		introductionIEnu = null;

	}

	IEnumerator _HideIntroduction(){
		// Collapse time scales with the current height in the same way, so a full panel takes
		// collapseTimeIntro.
		float timer = collapseTimeIntro * IntroductionBody.rect.height / initialIntroductionBodyRect.height;
		while(timer > 0f){
			timer -= Time.deltaTime;
			
			IntroductionBody.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical
			                                           , initialIntroductionBodyRect.height * timer / collapseTimeIntro);
			
			yield return null;
		}

		// The last step can leave a negative height, which this resets to zero.
		IntroductionBody.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
		introductionIEnu = null;
	}

	//ClipImageSwitcher
	public void ClipSelected(int clipNumber){
		if(filmStripUI != null){

			// The slider value, truncated to an int, chooses which film-strip slot is filled.
			int index = (int)filmStripUI.value;

			if(filmStripPos[index] != null){

				//if valid integer > changeToMatchingImages
				if(clipNumber >= 0){

					//Check if Image is in Scene
					if(archiveDisplayList[clipNumber] != null){
						//change Image to Image size 170x170
						filmStripPos[index].sprite = archiveDisplayList[clipNumber].GetComponent<Image>().sprite;
						//disable - turn off the button after selection!
						archiveDisplayList[clipNumber].interactable = false;
					}

				} else { //empty all
					filmStripPos[index].sprite = null;
				}

			}

			//Reenable the prev value button
			if(filmStripValue[index] >= 0){
				if(archiveDisplayList[filmStripValue[index]] != null){
					archiveDisplayList[filmStripValue[index]].interactable = true;
				}
			}
			//record
			filmStripValue[index] = clipNumber;

		}
	}

	//click pagetuner left
	public void ArchiveLeftPageClicked(){
		Debug.Log("Left Page Clicked!");
	}
	//click pagetuner right
	public void ArchiveRightPageClicked(){
		Debug.Log("Right Page Clicked!");
	}

	/// <summary>
	/// These playback buttons only log their name and change no state.
	/// </summary>
	public void RewindButtonClicked(){
		Debug.Log("Rewind Button Clicked!");
	}
	public void PlayButtonClicked(){
		Debug.Log("Play Button Clicked!");
	}
	public void StopButtonClicked(){
		Debug.Log("Stop Button Clicked!");
	}
	public void PauseButtonClicked(){
		Debug.Log("Pause Button Clicked!");
	}
	public void FowardButtonClicked(){
		Debug.Log("Foward Button Clicked!");
	}
}
