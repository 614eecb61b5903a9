/*
 * Holds serializable tutorial progress: one bool per tutorial step, plus a list of named flags
 * that have been reached. TransitionalRoomController reads the list, for example checking for
 * "revealIt" before unlocking the level 1 dressing room door. A new instance starts with every
 * bool false and an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class TutorialState {
    public bool monsterLocked;
    public bool manniLock;
    public bool trackingBlock;
    public bool tutorialStart;
    public bool radio;
    public bool lens;
    public bool bunny;
    public bool safe;
    public bool levelStart;
    public bool flashCharge;
    public bool sightSwap;
    public bool scanned;
    public bool kickTracking;
    public bool chase;
    public bool outrun;
    public bool death;
    public bool manni;
    public bool nearStation;
    public bool repairing;
    public bool fracture;
    public bool treasureEnter;
    public bool treasureLight;
    public bool treasurePass;
    public bool treasureFail;
    public bool endLocked;
    public bool cannister;
    public bool station;
    public bool returnStation;
    public bool resumeSearch;
    public bool puzzleLocked;
    public bool focusTip;
    public bool puzzleReady;
    public bool replay;
    public bool puzzleStart;
    public bool puzzleBeacon;
    public bool puzzleFirst;
    public bool puzzleDone;
    public bool masterKey;
    public bool levelEnd; 
    public bool profile;
    public bool bandage;
    public bool expose;
    public bool cutting;
    public bool collapsingLock;
    public bool collapsing;
    public bool escape;
    public bool memories;
    public bool hintAbility;

    /// <summary>
    /// With the OptionalField attribute, data saved before version 2 still deserializes, but
    /// formatter deserialization skips the constructor and field initializers, so the list can then
    /// be null.
    /// </summary>
    [OptionalField(VersionAdded = 2)]
    public List<string> tutorialFlagsReached = new List<string>();

    /// <summary>
    /// Sets every flag to false and empties the list, giving a fresh tutorial state.
    /// </summary>
    public TutorialState() {
        if (tutorialFlagsReached == null) {
            tutorialFlagsReached = new List<string>();
        }
        tutorialFlagsReached.Clear();

        monsterLocked     = false;
        manniLock         = false;
        trackingBlock     = false;
        tutorialStart     = false;
        radio             = false;
        lens              = false;
        bunny             = false;
        safe              = false;
        levelStart        = false;
        flashCharge       = false;
        sightSwap         = false;
        scanned           = false;
        kickTracking      = false;
        chase             = false;
        outrun            = false;
        death             = false;
        manni             = false;
        nearStation       = false;
        repairing         = false;
        fracture          = false;
        treasureEnter     = false;
        treasureLight     = false;
        treasurePass      = false;
        treasureFail      = false;
        endLocked         = false;
        cannister         = false;
        station           = false;
        returnStation     = false;
        resumeSearch      = false;
        puzzleLocked      = false;
        focusTip          = false;
        puzzleReady       = false;
        replay            = false;
        puzzleStart       = false;
        puzzleBeacon      = false;
        puzzleFirst       = false;
        puzzleDone        = false;
        masterKey         = false;
        levelEnd          = false; 
        profile           = false;
        bandage           = false;
        expose            = false;
        cutting           = false;
        collapsingLock    = false;
        collapsing        = false;
        escape            = false;
        memories          = false;
        hintAbility       = false;
    }
}
