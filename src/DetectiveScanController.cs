/*
 * Turns a scene object into scannable evidence for single-player play. When the player enters its
 * trigger and aims the targeting camera at its collider, holding Interact fills a three-second
 * scan, and the result is written into the shared progress data before the object flashes out.
 * Update drives the whole flow each frame: hasEntered comes from the trigger callbacks, hintState
 * makes the hint and glow appear only once, and scanAmount is a timer that resets whenever the
 * button is released or aim is lost. Glow is done with MaterialPropertyBlocks on the renderers
 * collected under root, through coroutines that share curEmission and _lerpIenu. Monster-type
 * evidence also removes its parent object once that type is completed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DetectiveScanController : MonoBehaviour
{
    public DetectionTypes primeType{
        get{return type;}
    }
    /// <summary>
    /// Reports bonusType whatever hasBonus holds; this class itself only uses the bonus type when
    /// hasBonus is set.
    /// </summary>
    public DetectionTypes secondType{
        get{return bonusType;}
    }
    /// <summary>
    /// True until scanAmount reaches scanTarget. Update uses it to tell a target lost mid-scan,
    /// which is reset, from one whose scan has already finished, which is left alone.
    /// </summary>
    public bool canScan{
        get{return scanAmount < scanTarget;}
    }
    /// <summary>
    /// Set once in Awake from the Singleton instance; every HUD, audio, progress and player lookup
    /// in this class goes through it.
    /// </summary>
    protected DollhouseAPI _api;
    [SerializeField] private DetectionTypes type;
    [SerializeField] private bool hasBonus;
    [SerializeField] private DetectionTypes bonusType;
    [SerializeField] private GameObject root;
    [SerializeField] private Collider col;
    [SerializeField] private Collider colAlt;
    /// <summary>
    /// Seconds the Interact button has been held on this target. It is compared against scanTarget
    /// (3), so a full scan takes three seconds of continuous holding.
    /// </summary>
    private float scanAmount = 0;
    /// <summary>
    /// Experience added to this type's evidence entry per completed scan; bonusExpAmt does the same
    /// for bonusType.
    /// </summary>
    [SerializeField] private int expAmt = 1;
    [SerializeField] private int bonusExpAmt = 1;
    private float scanTarget = 3;
    [SerializeField] private string iconPath;
    /// <summary>
    /// Emission level used when the object is not highlighted. maxGlowVal is the level faded to
    /// while the player aims at it, and it also scales the pulse range in Pulser.
    /// </summary>
    [SerializeField][Range(0,1)] private float minGlowVal;
    [SerializeField][Range(0,1)] private float maxGlowVal = 0.5f;
    [SerializeField] private GameObject finishedScanningEffect;
    /// <summary>
    /// 0 while no hint is shown, 1 once Update has shown the scan hint and turned the glow on. It
    /// lets the hint and glow fire once per targeting, and tells ResetScanState whether there is
    /// anything to hide.
    /// </summary>
    private int hintState = 0;

    /// <summary>
    /// Renderers found under root in Awake. Every emission write goes to these, so renderers added
    /// later are never lit.
    /// </summary>
    private List<Renderer> childRenderers = new List<Renderer>();
    /// <summary>
    /// Last emission written by LerpMeshEmission or TurnOffGlow, and the value the next fade starts
    /// from. Pulser and FlashAnimation write the renderers without updating it.
    /// </summary>
    private float curEmission;
    private bool isGlowing = false;
    /// <summary>
    /// Keeps the Pulser loop alive; clearing it ends the loop at its next check.
    /// </summary>
    private bool isPulsing = false;
    /// <summary>
    /// Set by OnTriggerEnter and cleared on exit, completion or Disable; Update does nothing while
    /// it is false.
    /// </summary>
    private bool hasEntered = false;

    Dollhouse.PlayerController.PlayerController playerController;
    /// <summary>
    /// Handle of the emission fade currently running, kept so a new fade can stop the old one. The
    /// fade clears it itself when it ends.
    /// </summary>
    IEnumerator _lerpIenu;

    void Awake(){
        _api = Singleton<DollhouseAPI>.Instance;
        // In multiplayer only this component is removed; the object and its colliders stay in
        // place.
        if(_api.gameManager.IsSinglePlayer){
            scanAmount = 0;
            hintState = 0;
            hasEntered = false;
            curEmission = minGlowVal;

            // Resets the state and paints every renderer with the resting glow, so the object
            // starts dim.
            childRenderers.Clear();
            if(root != null){
                // A property block changes emission per renderer without creating a material
                // instance for each one.
                MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
                Renderer[] rends = root.GetComponentsInChildren<Renderer>();
                foreach(Renderer rend in rends){
                    childRenderers.Add(rend);
                    rend.GetPropertyBlock(_propBlock);
                    // The linear level is converted with LinearToGammaSpace and used as a white
                    // emission colour; every emission write in this class uses the same
                    // conversion.
                    _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                    rend.SetPropertyBlock(_propBlock);
                }
            }

            // The local player may not exist yet, so the controller is polled in a coroutine.
            StartCoroutine(GetPlayerController());
        } else{
            Destroy(this);
        }
    }

    /// <summary>
    /// Removes the parent object of monster evidence when that monster type is already in the
    /// completed list, or unconditionally when checkBypass is true, as on scan completion. Other
    /// types are never affected. It runs once after the player controller is found, and at the end
    /// of each Update that gets past the early returns.
    /// </summary>
    public void SpecialMonsterCheck(bool checkBypass = false){
        if(type == DetectionTypes.MONSTER_1 || type == DetectionTypes.MONSTER_2 || type == DetectionTypes.MONSTER_3
            || type == DetectionTypes.MONSTER_4 || type == DetectionTypes.MONSTER_5 || type == DetectionTypes.MONSTER_6
            || type == DetectionTypes.MONSTER_7 || type == DetectionTypes.MONSTER_8 || type == DetectionTypes.MONSTER_9 
            || type == DetectionTypes.MONSTER_10 || type == DetectionTypes.MONSTER_11){

            if(_api.progressData.completedEvidenceList.Contains(type) || checkBypass){
                Destroy(transform.parent.gameObject);
            }

        }
    }

    /// <summary>
    /// Enables this object when target names its category and the scan is not finished. "manni"
    /// covers both the MANNI and MANNI_PENALTY types, "doll" the MONSTER types, "trap" the TRAP
    /// types and "wall" the ILLUSION_WALLS types. Any other string does nothing.
    /// </summary>
    public void TutorialEnableCheck(string target){
        // Once scanAmount has reached scanTarget the object is never switched back on here.
        if(scanAmount >= scanTarget){
            return;
        }
        switch(target){
        case "manni":
            if(type == DetectionTypes.MANNI_1 || type == DetectionTypes.MANNI_2 || type == DetectionTypes.MANNI_3
                || type == DetectionTypes.MANNI_4 || type == DetectionTypes.MANNI_5 || type == DetectionTypes.MANNI_6
                || type == DetectionTypes.MANNI_7 || type == DetectionTypes.MANNI_8 || type == DetectionTypes.MANNI_9 
                || type == DetectionTypes.MANNI_10 || type == DetectionTypes.MANNI_11 
                || type == DetectionTypes.MANNI_PENALTY_1 || type == DetectionTypes.MANNI_PENALTY_2 || type == DetectionTypes.MANNI_PENALTY_3 
                || type == DetectionTypes.MANNI_PENALTY_4 || type == DetectionTypes.MANNI_PENALTY_5 || type == DetectionTypes.MANNI_PENALTY_6
                || type == DetectionTypes.MANNI_PENALTY_7 || type == DetectionTypes.MANNI_PENALTY_8 || type == DetectionTypes.MANNI_PENALTY_9 
                || type == DetectionTypes.MANNI_PENALTY_10 || type == DetectionTypes.MANNI_PENALTY_11){
                Enable();
            }
            break;

        case "doll":
            if(type == DetectionTypes.MONSTER_1 || type == DetectionTypes.MONSTER_2 || type == DetectionTypes.MONSTER_3
                || type == DetectionTypes.MONSTER_4 || type == DetectionTypes.MONSTER_5 || type == DetectionTypes.MONSTER_6
                || type == DetectionTypes.MONSTER_7 || type == DetectionTypes.MONSTER_8 || type == DetectionTypes.MONSTER_9 
                || type == DetectionTypes.MONSTER_10 || type == DetectionTypes.MONSTER_11 ){
                Enable();
            }
            break;

        case "trap":
            if(type == DetectionTypes.TRAP_1 || type == DetectionTypes.TRAP_2 || type == DetectionTypes.TRAP_3
                || type == DetectionTypes.TRAP_4 || type == DetectionTypes.TRAP_5 || type == DetectionTypes.TRAP_6
                || type == DetectionTypes.TRAP_7 || type == DetectionTypes.TRAP_8 || type == DetectionTypes.TRAP_9 
                || type == DetectionTypes.TRAP_10 || type == DetectionTypes.TRAP_11 ){
                Enable();
            }
            break;

        case "wall":
            if(type == DetectionTypes.ILLUSION_WALLS_1 || type == DetectionTypes.ILLUSION_WALLS_2 || type == DetectionTypes.ILLUSION_WALLS_3
                || type == DetectionTypes.ILLUSION_WALLS_4 || type == DetectionTypes.ILLUSION_WALLS_5 || type == DetectionTypes.ILLUSION_WALLS_6
                || type == DetectionTypes.ILLUSION_WALLS_7 || type == DetectionTypes.ILLUSION_WALLS_8 || type == DetectionTypes.ILLUSION_WALLS_9 
                || type == DetectionTypes.ILLUSION_WALLS_10 || type == DetectionTypes.ILLUSION_WALLS_11){
                Enable();
            }
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// Undoes Disable: activates this object and the objects holding col and colAlt, and re-enables
    /// a collider on this object if it has one.
    /// </summary>
    public void Enable(){
        gameObject.SetActive(true);
        if(col != null){
            col.gameObject.SetActive(true);
        }
        if(colAlt){
            colAlt.gameObject.SetActive(true);
        }
        Collider altCol = GetComponent<Collider>();
        if(altCol){
            altCol.enabled = true;
        }
        // For monster evidence, every renderer under the parent is moved to the Interactive layer;
        // Disable puts them back on Default.
        if(type == DetectionTypes.MONSTER_1 || type == DetectionTypes.MONSTER_2 || type == DetectionTypes.MONSTER_3
                || type == DetectionTypes.MONSTER_4 || type == DetectionTypes.MONSTER_5 || type == DetectionTypes.MONSTER_6
                || type == DetectionTypes.MONSTER_7 || type == DetectionTypes.MONSTER_8 || type == DetectionTypes.MONSTER_9 
                || type == DetectionTypes.MONSTER_10 || type == DetectionTypes.MONSTER_11){
                    Renderer[] rends = transform.parent.GetComponentsInChildren<Renderer>();
                    foreach(Renderer rend in rends){
                        rend.gameObject.layer = LayerMask.NameToLayer("Interactive");
                    }
        }
    }

    /// <summary>
    /// Polls once per frame until the local player's PlayerController is found, then runs the first
    /// SpecialMonsterCheck, so an already completed monster is removed as soon as the player
    /// exists. If the local player never appears, the loop keeps waiting.
    /// </summary>
    IEnumerator GetPlayerController(){
        while(playerController == null){
            if(_api.localPlayerEntity != null){
                playerController = _api.localPlayerEntity.GetComponent<Dollhouse.PlayerController.PlayerController>();
            }

            yield return new WaitForEndOfFrame();
        }

        SpecialMonsterCheck(false);
    }

    protected void Update()
    {
        // Update picks the controller up itself as well, since it may run before the polling
        // coroutine finds it.
        if(playerController == null && _api.localPlayerEntity != null){
            playerController = _api.localPlayerEntity.GetComponent<Dollhouse.PlayerController.PlayerController>();
        }
        // Nothing happens until OnTriggerEnter has set hasEntered, and nothing happens again after
        // a completed scan clears it.
        if(!hasEntered || _api.exitedLevel || playerController == null){
            return;
        }
        if(!_api.gameManager.IsSinglePlayer && _api.progressData.countDownTimer <= 0){
            if(hintState == 1){
                _api.UI.hudDisplay.HideMessageHintLine();
                playerController.intControl.detectiveScannable = false;
                _api.UI.hudDisplay.HideDetectiveScan();
                _api.UI.hudDisplay.DetectiveScanCleanup();
                TurnOffGlow();
                _api.sfx.StopAudio();
                hintState = 0;
            }
            SpecialMonsterCheck(false);
            return;
        }
        //check for being in range
        if(col != null && _api.localPlayerEntity != null){
            // The player counts as aiming when either the main or the alternate collider is in the
            // targeting view.
            bool isTargettingCam = false;
            if(playerController.intControl.IsInTargettingCam(col)){
                isTargettingCam = true;
            }
            if(colAlt && playerController.intControl.IsInTargettingCam(colAlt)){
                isTargettingCam = true;
            }

            //reset/exit condition
            if(!isTargettingCam && canScan){
                ResetScanState();
                return;
            }else{
                // While aimed, the scan icon is refreshed every frame. The hint text, the
                // scannable flag and the glow are set only once per targeting, through hintState.
                _api.UI.hudControls.ShowDetectiveScanIcon();
                if(hintState == 0){
                    _api.UI.hudDisplay.ShowMessageHint("detectscan");
                    playerController.intControl.detectiveScannable = true;
                    TurnOnGlow();
                    hintState = 1;
                }

                //pressing scan
                if(_api.playerActions.Interact.IsPressed && playerController.state.invLens.shatterVal == 0){
                    // Pulsing starts on the first held frame; Pulser then speeds up as scanAmount
                    // grows.
                    if(!isPulsing){
                        GiveAttention();
                    }

                    // Progress is held time in seconds; at 60 frames per second, about 180 held
                    // frames reach the scanTarget of 3.
                    scanAmount += Time.deltaTime;
                    _api.sfx.PlayClipRepeat(_api.sfx.detectiveScanningClip);
                    _api.UI.hudDisplay.ShowDetectiveScan();
                    _api.UI.hudDisplay.StartImageScramble(iconPath);
                    _api.UI.hudDisplay.SetDetectiveScanValue(scanAmount, scanTarget);

                    //scan completed!
                    if(scanAmount >= scanTarget){
                        // The list is created on first use so the lookup below can run on fresh
                        // progress data.
                        if(_api.progressData.evidenceList == null){
                            _api.progressData.evidenceList = new List<DetectiveProgress>();
                        }
                        int prevListID = -1;
                        int prevBonusListID = -1;
                        //get existing detective progress for this type (if any)
                        for(int i=0;i<_api.progressData.evidenceList.Count;i++){
                            if(_api.progressData.evidenceList[i] != null && _api.progressData.evidenceList[i].type == type){
                                prevListID = i;
                            }
                            if(hasBonus
                                && _api.progressData.evidenceList[i] != null && _api.progressData.evidenceList[i].type == bonusType){
                                prevBonusListID = i;
                            }
                        }

                        int activeExp = 0;
                        int activeBonusExp = 0;
                        int expType = 0;
                        //add new progress entry or add exp
                        if(prevListID == -1 || prevListID >= _api.progressData.evidenceList.Count){
                            _api.progressData.evidenceList.Add(new DetectiveProgress(type,expAmt));
                            activeExp = expAmt;
                            expType = 2;
                        }
                        else{
                            _api.progressData.evidenceList[prevListID].collectedExp += expAmt;
                            activeExp = _api.progressData.evidenceList[prevListID].collectedExp;
                        }

                        //if theres a bonus type, do it again, but for the bonus type
                        if(hasBonus){
                            if(prevBonusListID == -1 || prevBonusListID >= _api.progressData.evidenceList.Count){
                                _api.progressData.evidenceList.Add(new DetectiveProgress(bonusType,bonusExpAmt));
                                activeBonusExp = bonusExpAmt;
                                    expType = 2;
                            }
                            else{
                                _api.progressData.evidenceList[prevBonusListID].collectedExp += bonusExpAmt;
                                activeBonusExp = _api.progressData.evidenceList[prevBonusListID].collectedExp;
                            }
                        }

                        //cleanup scan
                        _api.UI.hudDisplay.EndImageScramble();
                        // With checkBypass true, a monster's parent is destroyed at once. Destroy
                        // takes effect at the end of the frame, so the rest of this block still
                        // runs.
                        SpecialMonsterCheck(true);
                        // Deactivating the colliders and clearing hasEntered stops any further
                        // scanning. This branch is only reached when col was non-null above.
                        col.gameObject.SetActive(false);
                        if(colAlt){
                            colAlt.gameObject.SetActive(false);
                        }
                        hasEntered = false;
                        TakeAttention();
                        Collider altCol = GetComponent<Collider>();
                        if(altCol){
                            altCol.enabled = false;
                        }
                        // FlashAnimation jumps to full brightness, fades to zero over 0.25 s and
                        // then deactivates this object.
                        StartCoroutine(FlashAnimation(0.25f, 1f));
                        //calculate max amount
                        int maxEvidenceVal = 0;
                        int tmpExpRew = 5;
                        for(int i=0;i<_api.gameManager.evidenceExpPoints.Length;i++){
                            maxEvidenceVal += _api.gameManager.evidenceExpPoints[i];
                        }
                        //if progress is maxed, add it to the completed list
                        if(maxEvidenceVal <= activeExp && !_api.progressData.completedEvidenceList.Contains(type)){
                            _api.progressData.completedEvidenceList.Add(type);
                            tmpExpRew += 90;
                        }
                        // Existing entries are capped at the maximum so repeated scans cannot push
                        // them past it. expType is raised to at least 1, and a 2 already set is
                        // kept.
                        if(prevListID != -1){
                            _api.progressData.evidenceList[prevListID].collectedExp = Mathf.Min( _api.progressData.evidenceList[prevListID].collectedExp, maxEvidenceVal );
                            expType = Mathf.Max(1,expType);
                        }

                        //have the same logic for bonus
                        if(hasBonus){
                            // A bonus adds 5 to the reward even when it completes nothing, plus 90
                            // if it completes bonusType.
                            tmpExpRew += 5;
                            if(maxEvidenceVal <= activeBonusExp && !_api.progressData.completedEvidenceList.Contains(bonusType)){
                                _api.progressData.completedEvidenceList.Add(bonusType);
                                tmpExpRew += 90;
                            }
                            if(prevBonusListID != -1){ // item exists in collection list, cap the exp
                                _api.progressData.evidenceList[prevBonusListID].collectedExp = Mathf.Min( _api.progressData.evidenceList[prevBonusListID].collectedExp, maxEvidenceVal );
                                expType = Mathf.Max(1,expType);
                            }
                        }

                        //show messages based on what got collected
                        switch(expType){
                        case 1:
                            _api.UI.hudDisplay.ShowTargetTutorialMessage("DNEvidence");
                            break;
                        case 2:
                            _api.UI.hudDisplay.ShowTargetTutorialMessage("DNEvi");
                            break;
                        default:// none changed
                            break;
                        }

                        // In a tutorial map, this also plays the tutorial sequence for this
                        // category.
                        TutorialCheck();

                        //reward player with exp and effects
                        _api.sfx.StopAudio();
                        _api.sfx.PlayClip(_api.sfx.detectiveCompleteClip);
                        _api.statsManager.AddToExp(tmpExpRew);

                        // The optional effect is spawned without a parent at this object's
                        // position, so deactivating this object does not hide it.
                        if(finishedScanningEffect != null){
                            GameObject newEffect = Instantiate(finishedScanningEffect);
                            newEffect.transform.position = transform.position;
                        }
                    }
                }
                else{//interact button up
                    // Releasing Interact stops pulsing and throws away all progress, so a scan
                    // must be held without a break.
                    if(isPulsing){
                        TakeAttention();
                    }
                    scanAmount = 0;
                    _api.sfx.StopAudio();
                }
            }
        }
        else{
            //reset/exit condition
            if(canScan){
                ResetScanState();
            }
        }
        SpecialMonsterCheck(false);
    }

    /// <summary>
    /// Only when the map generator reports a tutorial, maps the evidence category to a tutorial
    /// sequence name. MANNI and MANNI_PENALTY share "analyzeManni"; any other type plays nothing.
    /// </summary>
    private void TutorialCheck(){
        if(_api.mapgen.isTutorial){
            switch (type){
            case DetectionTypes.ILLUSION_WALLS_1:
            case DetectionTypes.ILLUSION_WALLS_2:
            case DetectionTypes.ILLUSION_WALLS_3:
            case DetectionTypes.ILLUSION_WALLS_4:
            case DetectionTypes.ILLUSION_WALLS_5:
            case DetectionTypes.ILLUSION_WALLS_6:
            case DetectionTypes.ILLUSION_WALLS_7:
            case DetectionTypes.ILLUSION_WALLS_8:
            case DetectionTypes.ILLUSION_WALLS_9:
            case DetectionTypes.ILLUSION_WALLS_10:
            case DetectionTypes.ILLUSION_WALLS_11:
                _api.tutorialManager.PlayTutorialSequence("analyzeWall");
                break;
            case DetectionTypes.MANNI_1:
            case DetectionTypes.MANNI_2:
            case DetectionTypes.MANNI_3:
            case DetectionTypes.MANNI_4:
            case DetectionTypes.MANNI_5:
            case DetectionTypes.MANNI_6:
            case DetectionTypes.MANNI_7:
            case DetectionTypes.MANNI_8:
            case DetectionTypes.MANNI_9:
            case DetectionTypes.MANNI_10:
            case DetectionTypes.MANNI_11:
                _api.tutorialManager.PlayTutorialSequence("analyzeManni");
                break;
            case DetectionTypes.MANNI_PENALTY_1:
            case DetectionTypes.MANNI_PENALTY_2:
            case DetectionTypes.MANNI_PENALTY_3:
            case DetectionTypes.MANNI_PENALTY_4:
            case DetectionTypes.MANNI_PENALTY_5:
            case DetectionTypes.MANNI_PENALTY_6:
            case DetectionTypes.MANNI_PENALTY_7:
            case DetectionTypes.MANNI_PENALTY_8:
            case DetectionTypes.MANNI_PENALTY_9:
            case DetectionTypes.MANNI_PENALTY_10:
            case DetectionTypes.MANNI_PENALTY_11:
                _api.tutorialManager.PlayTutorialSequence("analyzeManni");
                break;
            case DetectionTypes.MONSTER_1:
            case DetectionTypes.MONSTER_2:
            case DetectionTypes.MONSTER_3:
            case DetectionTypes.MONSTER_4:
            case DetectionTypes.MONSTER_5:
            case DetectionTypes.MONSTER_6:
            case DetectionTypes.MONSTER_7:
            case DetectionTypes.MONSTER_8:
            case DetectionTypes.MONSTER_9:
            case DetectionTypes.MONSTER_10:
            case DetectionTypes.MONSTER_11:
                _api.tutorialManager.PlayTutorialSequence("analyzeDoll");
                break;
            case DetectionTypes.TRAP_1:
            case DetectionTypes.TRAP_2:
            case DetectionTypes.TRAP_3:
            case DetectionTypes.TRAP_4:
            case DetectionTypes.TRAP_5:
            case DetectionTypes.TRAP_6:
            case DetectionTypes.TRAP_7:
            case DetectionTypes.TRAP_8:
            case DetectionTypes.TRAP_9:
            case DetectionTypes.TRAP_10:
            case DetectionTypes.TRAP_11:
                _api.tutorialManager.PlayTutorialSequence("analyzeTrap");
                break;
            default:
                break;
            }
        }
    }

    /// <summary>
    /// Clears the hint, the scannable flag and the glow only if hintState says they were shown. It
    /// then always resets hintState, sets scanAmount to targetScanAmount and stops audio. Passing a
    /// value at or above scanTarget leaves canScan false, so the reset branches in Update skip this
    /// object.
    /// </summary>
    public void ResetScanState(float targetScanAmount = 0){
        if(hintState == 1){
            _api.UI.hudDisplay.HideMessageHintLine();
            if(playerController != null){
                playerController.intControl.detectiveScannable = false;
            }
            TurnOffGlow();
        }
        hintState = 0;
        scanAmount = targetScanAmount;
        _api.sfx.StopAudio();
    }
    
    /// <summary>
    /// Undoes Enable and moves monster renderers back to the Default layer. Unlike ResetScanState,
    /// it also hides the scan bar when the player was inside.
    /// </summary>
    public void Disable(){
        gameObject.SetActive(false);
        if(col != null){
            col.gameObject.SetActive(false);
        }
        if(colAlt){
            colAlt.gameObject.SetActive(false);
        }
        Collider altCol = GetComponent<Collider>();
        if(altCol){
            altCol.enabled = false;
        }
        if(type == DetectionTypes.MONSTER_1 || type == DetectionTypes.MONSTER_2 || type == DetectionTypes.MONSTER_3
                || type == DetectionTypes.MONSTER_4 || type == DetectionTypes.MONSTER_5 || type == DetectionTypes.MONSTER_6
                || type == DetectionTypes.MONSTER_7 || type == DetectionTypes.MONSTER_8 || type == DetectionTypes.MONSTER_9 
                || type == DetectionTypes.MONSTER_10 || type == DetectionTypes.MONSTER_11){
                    Renderer[] rends = transform.parent.GetComponentsInChildren<Renderer>();
                    foreach(Renderer rend in rends){
                        rend.gameObject.layer = LayerMask.NameToLayer("Default");
                    }
        }
        // HUD and scan state are cleared only if the player was inside the trigger. The object was
        // already deactivated above, so TurnOffGlow takes its immediate, non-coroutine path.
        if(hasEntered){
            hasEntered = false;
            _api.UI.hudDisplay.HideMessageHintLine();
            if(playerController != null){
                playerController.intControl.detectiveScannable = false;
            }
            _api.UI.hudDisplay.HideDetectiveScan();
            _api.UI.hudDisplay.DetectiveScanCleanup();
            TurnOffGlow();
            scanAmount = 0;
        }

        _api.sfx.StopAudio();
    }

    void OnTriggerEnter( Collider other){
        // Arming needs the Player tag and a type not yet completed, so completed evidence never
        // shows a scan prompt again. Entering resets progress and hint state, so Update shows the
        // hint afresh.
        if(other.tag == "Player" && !_api.progressData.completedEvidenceList.Contains(type)){
            scanAmount = 0;
            hintState = 0;
            hasEntered = true;
        }
    }

    void OnTriggerExit(Collider other){
        // Leaving always clears the HUD, glow, progress and hasEntered, whether or not a scan was
        // running. hintState is left as is; OnTriggerEnter resets it on re-entry.
        if(other.tag == "Player"){
            _api.UI.hudDisplay.HideMessageHintLine();
            if(playerController != null){
                playerController.intControl.detectiveScannable = false;
            }
            _api.UI.hudDisplay.HideDetectiveScan();
            _api.UI.hudDisplay.DetectiveScanCleanup();
            TurnOffGlow();
            scanAmount = 0;
            hasEntered = false;
            _api.sfx.StopAudio();
        }
    }

    /// <summary>
    /// Starts a fade to maxGlowVal; isGlowing makes repeated calls do nothing. Any fade still
    /// running is stopped first, so two fades never fight over curEmission.
    /// </summary>
    void TurnOnGlow(){
        if(isGlowing){
            return;
        }
        isGlowing = true;
        if(_lerpIenu != null){
            StopCoroutine(_lerpIenu);
        }
        _lerpIenu = LerpMeshEmission(maxGlowVal);
        StartCoroutine(_lerpIenu);
    }

    void TurnOffGlow(){
        if(!isGlowing){
            return;
        }
        isGlowing = false;
        if(_lerpIenu != null){
            StopCoroutine(_lerpIenu);
        }
        // Coroutines cannot start on an inactive object, so when inactive the resting level is
        // written to every renderer at once.
        if(gameObject.activeInHierarchy){
            _lerpIenu = LerpMeshEmission(minGlowVal);
            StartCoroutine(_lerpIenu);
        }else{
            curEmission = minGlowVal;
            MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
            foreach(Renderer rend in childRenderers){
                rend.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                rend.SetPropertyBlock(_propBlock);
            }
        }

    }

    /// <summary>
    /// Fades curEmission toward lerpTarget over 0.25 s, writing all child renderers each frame.
    /// Each step blends from the already-updated curEmission rather than from startEmission. After
    /// the loop the exact target is written, since the last frame usually ends short of it, and
    /// _lerpIenu is cleared to show no fade is running.
    /// </summary>
    IEnumerator LerpMeshEmission(float lerpTarget){
        MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
        float startEmission = curEmission;
        float animDuration = 0.25f;
        float startTime = Time.time;
        while(Time.time - startTime < animDuration){
            curEmission = Mathfx.Hermite(curEmission, lerpTarget, (Time.time - startTime) / animDuration);
            foreach(Renderer rend in childRenderers){
                rend.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                rend.SetPropertyBlock(_propBlock);
            }
            yield return new WaitForEndOfFrame();
        }

        curEmission = lerpTarget;
        foreach(Renderer rend in childRenderers){
            rend.GetPropertyBlock(_propBlock);
            _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            rend.SetPropertyBlock(_propBlock);
        }

        _lerpIenu = null;
        yield break;
    }

    /// <summary>
    /// Starts Pulser once, and isPulsing prevents a second pulse loop. TakeAttention only clears
    /// the flag: Pulser ends at its next check, leaving its last value on the renderers and
    /// curEmission untouched.
    /// </summary>
    public void GiveAttention(){
        if(isPulsing){
            return;
        }

        isPulsing = true;
        StartCoroutine(Pulser());
    }

    public void TakeAttention(){
        isPulsing = false;
    }

    private IEnumerator Pulser() {
        MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
        // nextVal is the sine phase; starting it from Time.time only offsets the wave.
        float nextVal = Time.time;
        while(isPulsing){
            //pause pausing
            if(_api.enableGlobalPausing && _api.localPlayer.paused){
                yield return new WaitForEndOfFrame();
                continue;
            }
            // The phase speed grows with progress: at scanAmount/scanTarget 0 it advances π per
            // second, and at 1 it is 7 times faster.
            nextVal += Mathf.PI * Time.deltaTime * (1 + Mathf.Pow(scanAmount/scanTarget, 1.25f) * 6);
            // (sin+1)/8 stays between 0 and 0.25, and the cubic term adds up to 0.75 near the end,
            // so curVal runs from 0 to 1 and the pulse brightens as the scan completes.
            float curVal = ((Mathf.Sin(nextVal) + 1)/8) + (Mathf.Pow(scanAmount/scanTarget,3f) * 0.75f);
            // The upper bound is five times maxGlowVal, capped at 0.5. With maxGlowVal 0.5 the
            // emission swings between 0.375 and 0.5; with 0.05, between 0.0375 and 0.25.
            float emission = Mathf.Clamp01(Mathf.Lerp(maxGlowVal * 0.75f, Mathf.Clamp(maxGlowVal * 5,0,0.5f), curVal));
            foreach(Renderer rend in childRenderers){
                rend.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(emission));
                rend.SetPropertyBlock(_propBlock);
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// The local curEmission hides the field, so the flash never changes the value later fades
    /// start from. Brightness jumps to target, eases to 0 over duration, is set to exactly 0, and
    /// then the object is deactivated, which also stops its other coroutines such as Pulser.
    /// </summary>
    IEnumerator FlashAnimation(float duration = 0.3f, float target = 1){
        MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
        float curEmission = target;
        foreach(Renderer rend in childRenderers){
            rend.GetPropertyBlock(_propBlock);
            _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            rend.SetPropertyBlock(_propBlock);
        }

        float startTime = Time.time;
        // A duration of 0 or less skips the fade and goes straight to zero.
        while(duration > 0 && Time.time - startTime < duration){
            float progress = (Time.time - startTime) / duration;
            curEmission = Mathfx.Hermite(target, 0, progress);
            foreach(Renderer rend in childRenderers){
                rend.GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
                rend.SetPropertyBlock(_propBlock);
            }
            yield return new WaitForEndOfFrame();
        }

        curEmission = 0;
        foreach(Renderer rend in childRenderers){
            rend.GetPropertyBlock(_propBlock);
            _propBlock.SetColor("_EmissionColor", Color.white * Mathf.LinearToGammaSpace(curEmission));
            rend.SetPropertyBlock(_propBlock);
        }

        gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Later checks read the new type; nothing already applied, such as the renderer layer set by
    /// Enable, is redone.
    /// </summary>
    public void SetDetectionType(DetectionTypes newType){
        type = newType;
    }

    /// <summary>
    /// Sets all three bonus fields together. With useBonus false, the type and exp are still
    /// stored, but scan completion ignores them.
    /// </summary>
    public void SetBonusDetectionType(DetectionTypes newType, bool useBonus = true, int exp = 1){
        hasBonus = useBonus;
        bonusType = newType;
        bonusExpAmt = exp;
    }
}
