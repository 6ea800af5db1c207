/*
 * Runs an arena match on top of GameType. Every car a player takes gets an ArenaAI component. A
 * wrecked player who has not forfeited gets a car check five seconds later. Once the time limit
 * has passed since the start, every car is braked and the game ends. The classification puts
 * players still in the game above those who forfeited, then orders them by score. Soft respawns
 * are never ghosted, and spawns go to the least queued spawn points, preferring unblocked ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MELDENEX
{
	public class ArenaGame : GameType
	{
		public float timeLimit { get; private set; }

		public override void Init(GameTypeHandler behaviour, GameData settings)
		{
			base.Init(behaviour, settings);

			timeLimit = settings.m_timeLimit;
		}

		protected override void PlayerPossessedCar(int playerId, GameObject car)
		{
			base.PlayerPossessedCar(playerId, car);

			car.AddComponent<ArenaAI>();
		}

		protected override void CarWrecked(int wreckedId, GameObject wreckedCar, int? wreckerId, GameObject wreckerCar)
		{
			base.CarWrecked(wreckedId, wreckedCar, wreckerId, wreckerCar);

			PlayerInfo playerInfo = GetPlayerInfo(wreckedId);
			if(!playerInfo.m_forfeited)
			{
				// The coroutine runs on the handler's MonoBehaviour because GameType itself cannot
				// start coroutines.
				handler.StartCoroutine(NewCarTimer(wreckedId));
			}
		}

		/// <summary>
		/// Players who have not forfeited sort first. Otherwise the comparison uses score*100 + id,
		/// largest first: scores 3 and 2 with ids 1 and 4 give 301 and 204, so the first player
		/// ranks ahead. With equal scores the higher id comes first, as long as ids stay below 100.
		/// </summary>
		static int PlayerSortComparison(PlayerInfo a, PlayerInfo b)
		{
			if(a.m_forfeited && !b.m_forfeited)
			{
				return 1;
			}
			if(!a.m_forfeited && b.m_forfeited)
			{
				return -1;
			}


			int playerAScore = a.m_score * 100 + a.m_Id;
			int playerBScore = b.m_score * 100 + b.m_Id;

			return playerBScore - playerAScore;
		}

		public override void GetClassification(ref PlayerInfo[] classification)
		{
			System.Array.Resize(ref classification, allPlayerInfo.Count);
			allPlayerInfo.CopyTo(classification, 0);
			System.Array.Sort(classification, PlayerSortComparison);
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			float time = Time.time;

			// The check only runs once startTime is positive and a positive limit is set, so a
			// limit of zero or less means the match never times out.
			if(!gameEnded && startTime > 0 && timeLimit > 0 && time > startTime + timeLimit)
			{
				foreach (GameObject each in allCars)
				{
					ForceBrakes(each, true);
				}
				
				EndGame();
			}

			if(gameEnded || startTime <= 0)
			{
				// Game isn't ready
				return;
			}


		}

		protected override void GetSoftRespawnLocation(int playerId, out Vector3 position, out Quaternion rotation, out bool ghost)
		{
			base.GetSoftRespawnLocation(playerId, out position, out rotation, out ghost);
			// The base class may choose a ghost respawn, but arena respawns always come back
			// solid.
			ghost = false;
		}

		IEnumerator NewCarTimer(int playerId)
		{
			yield return new WaitForSeconds(5);

			GameObject car = GetCar(playerId);
			// The car is only replaced if it is gone or still dead after the wait, so a car
			// revived in the meantime is kept.
			if (car == null || car.GetComponent<CarDamage>().dead)
			{
				Respawn (playerId);
			}
		}

		protected override Transform FindSpawnPoint(int playerId)
		{
			// Only points with the shortest spawn queue are used, and of those only points with no
			// car within radius 1 on the "Car" layer. If every candidate is blocked, any of them is
			// used: GameType.Update holds the queued spawn until its point is clear.
			int shortestQueue = Mathf.Min(System.Array.ConvertAll(spawnPoints, t => SpawnQueueLength(t)));

			var validPoints = new List<Transform>();
			var candidates = new List<Transform>();
			foreach (Transform each in spawnPoints)
			{
				if (SpawnQueueLength(each) > shortestQueue) continue;
				candidates.Add(each);
				
				if (!Physics.CheckSphere(each.position, 1, 1 << LayerMask.NameToLayer("Car")))
				{
					validPoints.Add(each);
				}
			}

			if (validPoints.Count == 0) validPoints = candidates;
			return validPoints[Random.Range(0, validPoints.Count)];
		}
	}
}
