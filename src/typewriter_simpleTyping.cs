/*
 * Drives a typewriter component from the keyboard: Start finds it once, then Update checks keys
 * every frame and passes presses and releases to the matching typewriter methods. The letter and
 * paper calls write their typewriter.errors result into one local, which is logged at frame end if
 * it is not not_set.
 */
using UnityEngine;

public class typewriter_simpleTyping : MonoBehaviour {

    typewriter type;

    // Use this for initialization
    void Start () {
        // Needs a scene object named Typewriter whose first child carries the typewriter
        // component, since Update uses type every frame.
        type = GameObject.Find("Typewriter").transform.GetChild(0).GetComponent<typewriter>();
    }

    // Update is called once per frame
    void Update () {

        // Reset every frame, and each later assignment overwrites an earlier one, so only the last
        // result in a frame is logged.
        typewriter.errors e = typewriter.errors.not_set;

        //TAUTOTYPE
        if (Input.GetKeyDown(KeyCode.F5))
        {
            type.TypeString("Me - autotyping!\nI can write the whole page.\n", 0.1f,0.4f);
        }

        //CHARACTERS
        for (int i = 0; i < type.letters.Length; i++) {
            // The key name is the lowercased character at index i; for example, if letters began
            // with "Q", index 0 would check key "q" and pass 0.
            if(Input.GetKeyDown(type.letters.Substring(i,1).ToLower())) {
                e = type.PressButtonAndType(i);
            }
            if(Input.GetKeyUp(type.letters.Substring(i,1).ToLower())) {
                e = type.ReleaseButton(i);
            }
        }
        //SPACE
        if (Input.GetKeyDown(KeyCode.Space))
        {
            type.PressSpace();
        }
        if (Input.GetKeyUp(KeyCode.Space))
        {
            type.ReleaseSpace();
        }
        //SHIFT
        if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
        {
            type.PressShift();
        }
        if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
        {
            type.ReleaseShift();
        }

        //PAPER INITIALISATION
        if (Input.GetKeyDown(KeyCode.F2))
        {
            e = type.PaperInit();
        }
        //PAPER CUT/LINE FEED OR ENTER
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            e = type.PaperToNextPosition();
        }
        //PAPER OUT
        if (Input.GetKeyDown(KeyCode.End))
        {
            e = type.PaperOut();
        }
        //CARRIAGE RETURN
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            type.CarriageReturn();
        }




        //ERROR HANDLING
        if (e != typewriter.errors.not_set) {
            Debug.Log("Typewriter return error: " + e.ToString());
        }


    }
}
