/*
 * Creates computer-controlled Photon players whose game and win counts are randomized around the
 * local user's own stats, so they look like comparable opponents. Names come from a fixed list,
 * walked in order through an index kept on UserData.
 */
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;

public class AIPhotonPlayer : PhotonPlayer {
   const float MIN_WIN_GAMES_OF_USERS = 0.9f;
   const float MAX_WIN_GAMES_USERS = 1.1f;
   const float MIN_TOTAL_GAMES_OF_USERS = 0.9f;
   const float MAX_TOTAL_GAMES_OF_USERS = 1.1f;
   const int POSSIBLE_GAMES_DIFFERENCE = 5;
   const int POSSIBLE_WINS_DIFFERENCE = 2;

   public AIPhotonPlayer(bool isLocal, int actorID, string name) : base(isLocal, actorID, name){}
   protected internal AIPhotonPlayer(bool isLocal, int actorID, ExitGames.Client.Photon.Hashtable properties) : base(isLocal, actorID, properties){}

   public static readonly string[] possibleNames = {"Starshaper", "Dilkree", "Gall", "Fearlessbinder", "Whiteshaper", "Mokelv", "Mirariel", "Gaginn", "Gholbidar", "Alsasius", "Sandis", "Codor", "Samugrel", "Kashura", "Tojadal", "Huginn", "Perirdana", "Nijurus", "Aurinadar", "Taugami", "Aura", "Brarana", "Dawnbringer", "Faulmaran", "Moonblade", "Buzarad", "Peath", "Andromalas", "Kalmaran", "Sirahuginn", "Thothis", "Kagasida", "Monn", "Maushicage", "Kelas", "Karana", "Drelardana", "Thorana", "Coithis", "Malolmeena", "Gravelwing", "Ghonrad", "Cordarim", "Kigam", "Drelanaya", "Tajinn", "Brightbearer", "Gorn", "Zolom", "Mom", "Mnekus", "Beazedi", "Peghma", "Tugami", "Mananadar", "Graniriel", "Blackhammer", "Drelazel", "Windmaster", "Lainadar", "Fegor", "Dolrajas", "Shagul", "Flamescar", "Vogore", "Modilore", "Ianriel", "Akibar", "Snowworker", "Kelas", "Ceremeena", "Rainrunner", "Borim", "Kirg", "Samugrel", "Ballanis", "Kesida", "Shaligas", "Darkbrand", "Nualune", "Alsalanim", "Dagda", "Hurin", "Grozragore", "Fenrijin", "Sharpshade", "Tygrajurus", "Sanris", "Coifyn", "Gataur", "Balbine", "Murn", "Gavinrandis", "Mukus", "Malarn", "Truepick", "Whitestalker", "Dagdarn", "Zulrajas", "Badwyn"};
   static int id = -1;

   public static AIPhotonPlayer CreateNew() {
      // With 100 user games, the float range is 90 to 110, truncated to an int. The integer jitter
      // on the next line adds -5 to 4, because the int overload excludes its maximum.
      int gamesAmount = (int) Random.Range(MIN_WIN_GAMES_OF_USERS * IWSingletonMonoBehaviourAuto<UserData>.Instance.GamesAmount, MAX_WIN_GAMES_USERS * IWSingletonMonoBehaviourAuto<UserData>.Instance.GamesAmount);
      gamesAmount += Random.Range(-POSSIBLE_GAMES_DIFFERENCE, POSSIBLE_GAMES_DIFFERENCE);
      if (gamesAmount < 0) gamesAmount = 0;

      int winsAmount = (int) Random.Range(MIN_TOTAL_GAMES_OF_USERS * IWSingletonMonoBehaviourAuto<UserData>.Instance.WinsAmount, MAX_TOTAL_GAMES_OF_USERS * IWSingletonMonoBehaviourAuto<UserData>.Instance.WinsAmount);
      winsAmount += Random.Range(-POSSIBLE_WINS_DIFFERENCE, POSSIBLE_WINS_DIFFERENCE);
      if (winsAmount < 0) winsAmount = 0;
      // Clamping here keeps wins no greater than games, even when the two random draws diverge.
      if (winsAmount > gamesAmount) winsAmount = gamesAmount;

      AIPhotonPlayer player = new AIPhotonPlayer(false, -1, GetName());
      // Post-decrement gives successive AI players the ids "-1", "-2", "-3" and so on within a
      // run. They all start with score 0 and are already marked ready.
      player.customProperties = new ExitGames.Client.Photon.Hashtable { { "games", gamesAmount }, { "wins", winsAmount }, {"score", 0 }, {"isReady", true}, { "player_id", (id--).ToString() } };
      return player;
   }

   private static string GetName() {
      // The stored index must already lie between 0 and Length-1, or this lookup throws. The reset
      // below wraps it back to 0 after the last name.
      string name = possibleNames[IWSingletonMonoBehaviourAuto<UserData>.Instance.AIPlayerNameIndex++];
      if (IWSingletonMonoBehaviourAuto<UserData>.Instance.AIPlayerNameIndex == possibleNames.Length)
         IWSingletonMonoBehaviourAuto<UserData>.Instance.AIPlayerNameIndex = 0;
      return name;
   }
}
