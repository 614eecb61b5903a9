using UnityEngine;

public class WinGameDoor : MonoBehaviour
{
    private DollhouseAPI _api;
    // Start is called before the first frame update
    private void Start()
    {
        _api = Singleton<DollhouseAPI>.Instance;
    }

    // Update is called once per frame
    private void Update()
    {
        
    }

    /// <summary>
    /// Any entity that interacts ends the game as a win.
    /// </summary>
    public void Interact(BoltEntity p){
        _api.gameManager.OnWinGame();
    }
}
