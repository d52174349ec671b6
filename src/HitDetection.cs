/*
 * Handles knife triggers on a target whose own tag decides the outcome. A Victim hit costs a coin,
 * greys a health icon and, at zero health, tips the victim over and ends the game. An Enemy hit
 * earns a coin, flashes red and, at zero health, lets its parts fall and starts the next level.
 * Both share Hit, which stops the knife, pins it to the target, clamps coins and score at zero,
 * saves coins and destroys the knife after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HitDetection : MonoBehaviour {
	//Scene
	public static GameObject SC;
	public static Camera MainCam;
	public static ParticleSystem PS;

	/// <summary>
	/// Static references are overwritten by every instance's Awake with the same named scene
	/// objects.
	/// </summary>
	void Awake(){
		//Reload Objects
		SC = GameObject.Find ("Scene Controller");
		MainCam = GameObject.Find ("Main Camera").GetComponent<Camera> ();
	}

	void OnTriggerEnter(Collider col){
		if (col.tag == "Knife") {
			//Victim
			if (tag == "Victim") {
				Hit (col.gameObject, -1);

				//Blood
				Instantiate (Resources.Load ("Blood"), col.transform);
				SceneController.SController.PlaySound ("victim_hit");
				transform.DOShakePosition (0.5f, 1f, 10, 90, false, true);
				// Indexing before the decrement greys the last lit icon: with 3 health, icon 2
				// goes grey and health becomes 2.
				SceneController.VictimHPIcon [SceneController.VictimHP - 1].color = new Color32 (0, 0, 0, 88);
				SceneController.VictimHP--;

				//Game Over
				if (SceneController.VictimHP == 0) {
					int rand = Utility.RandomRangeExcept (-1, 2, 0);
					//Animation Die
                    SceneController.SController.PlaySound("victim_dead");
					GetComponent<SceneObject> ().IsDead = true;
					SceneController.IsGameOver = true;
					// rand scales a 90 degree roll around Z for the fall.
					SceneController.Victim.transform.DORotate (new Vector3 (0, 0, 90 * rand), 0.4f);
					StartCoroutine (SceneController.GameOver (0.7f));
				}
			}
			//Villain
			else if (tag == "Enemy") {
				Hit (col.gameObject, 1);
				// Started before the decrement, so the flash sees health as it was before this
				// hit.
				StartCoroutine (VillainRedEffect (0.08f));
                SceneController.SController.PlaySound("boss_hit");
				SceneController.VillainHPIcon [SceneController.VillainHP - 1].color = new Color32 (0, 0, 0, 88);
				SceneController.VillainHP--;

				//Game Over
				if (SceneController.VillainHP == 0) {
					//Animation Destroy
					SceneController.SController.PlaySound ("boss_dead");
					GetComponent<SceneObject> ().IsDead = true;
					SceneController.IsGameOver = true;
					// While the knife is removed after 0.2 seconds, it slides 32 units down
					// locally.
					StartCoroutine (DestroyKnife (col.gameObject, 0.2f));
					col.transform.DOLocalMoveY (col.transform.localPosition.y - 32f, 0.22f);

					//Dead
					foreach (Transform T in transform) {
						if (T.name != "RedModel") {
							T.GetComponent<Rigidbody> ().isKinematic = false;
						}
					}

					StartCoroutine (SceneController.StartNextLevel (0.8f));
				}
			}
		}
	}

	/// <summary>
	/// Parenting the knife keeps it stuck to the moving target; disabling its collider stops
	/// further triggers. With 0 coins, a victim hit gives -1, clamped back to 0.
	/// </summary>
	void Hit(GameObject knife, int coinReward){
		StopMotion (knife);
		knife.transform.SetParent (transform);

        SceneController.CoinsCount += coinReward;
        SceneController.ScoreCount += coinReward;
        if (SceneController.CoinsCount < 0)
        {
            SceneController.CoinsCount = 0;
        }
        if (SceneController.ScoreCount < 0)
        {
            SceneController.ScoreCount = 0;
        }
        SaveCoins ();
		SceneController.CoinsText.text = SceneController.CoinsCount.ToString ();

		knife.GetComponent<Collider> ().enabled = false;
		StartCoroutine (DestroyKnife (knife, 0.5f));
	}

	void StopMotion(GameObject obj){
		obj.GetComponent<SceneObject> ().Speed = new Vector3 (0, 0, 0);
		obj.GetComponent<SceneObject> ().IsThrown = false;
		obj.GetComponent<SceneObject> ().IsLanded = true;
	}

	/// <summary>
	/// Only coins are persisted here, not score.
	/// </summary>
	void SaveCoins(){
		PlayerPrefs.SetInt ("CoinsCount", SceneController.CoinsCount);
		PlayerPrefs.Save ();
	}

	IEnumerator DestroyKnife(GameObject obj, float delay){
		yield return new WaitForSeconds (delay);
		Destroy(obj);
	}

	IEnumerator VillainRedEffect(float time){
		// With 1 health left the hit is lethal, so no flash; at 2 or more, child 0 shows for the
		// given time.
		if (SceneController.VillainHP > 1) {
			transform.GetChild (0).gameObject.SetActive (true);
			yield return new WaitForSeconds (time);
			transform.GetChild (0).gameObject.SetActive (false);
		}
	}
}
