/*
 * Loads the player's achievements once at start, then logs each achievement's fields and the total
 * count, or logs the error message on failure.
 */
using UnityEngine;

public class GoogleTest : MonoBehaviour {

	void Start () {

		GooglePlayManager.ActionAchievementsLoaded += OnAchivmentsLoaded;
		SA_Singleton<GooglePlayManager>.instance.LoadAchievements();
	}
	
	private void OnAchivmentsLoaded(GooglePlayResult result) {
		// Unsubscribing first means the handler runs for only one load result.
		GooglePlayManager.ActionAchievementsLoaded -= OnAchivmentsLoaded;
		if(result.isSuccess) {
			// Ids come from the keys of the manager's achievements dictionary, and each id is
			// looked up again to get its full record.
			foreach(string id in SA_Singleton<GooglePlayManager>.instance.achievements.Keys) {
				GPAchievement achievement = SA_Singleton<GooglePlayManager>.instance.GetAchievement(id);
				
				Debug.Log(achievement.id);
				Debug.Log(achievement.name);
				Debug.Log(achievement.description);
				Debug.Log(achievement.type);
				Debug.Log(achievement.state);
				
				Debug.Log(achievement.currentSteps);
				Debug.Log(achievement.totalSteps);
			}
			
			Debug.Log("Total Achievements:" + SA_Singleton<GooglePlayManager>.instance.achievements.Count.ToString());			
		} else {
			Debug.Log("Achievements Loaded error: " + result.message);
		}
	}
}
