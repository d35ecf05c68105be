/*
 * Starts a turn-based network game with a given player: it flags async mode, sets the opponent,
 * loads the saved game when the id is nonzero, and runs the invite coroutine on the instance that
 * Awake registers, which must exist first.
 */
using UnityEngine;

public class AsyncMultiplayer : MonoBehaviour {

	public static AsyncMultiplayer ins = null;
	
	
    public static bool is_runAsync = false;
    public static bool is_useAsyncGame {
        get {
            return false;
        }
    }

	void Awake () 
	{
        ins = this;
	}
    
    public static void StartAsyncGame(ulong game_id, string player_id) 
    {

        Debug.Log("Start Async Game: " + game_id + " with: " + player_id);
        StonesSaveData.NetworkGameData savedGameData = null;

        is_runAsync =  true;
        ChooseTeamInterfaceScript.hideUserList();

        
		//choose logic Players
		MasterNetwork.choose_otherPlayer(new PhotonPlayer(true, 0, player_id));

        Debug.Log("MasterNetwork.otherPlayer: " + MasterNetwork.otherPlayer);

        // A zero id means there is no stored game, so only the invite coroutine runs.
        if (game_id != 0)
        {
            savedGameData = StonesSaveData.getSavedGame(game_id, false);
         
            StonesSaveData.otherPlayerDate = savedGameData.firstPlayerData.savingDate.ToString();
            StonesSaveData.loadSavedGameForPlay(game_id);
        }

        ins.StartCoroutine(StonesSaveData.onReceiveSavedGameInvite(game_id));
        
    }


    void Update () 
	{
	
	}
}
