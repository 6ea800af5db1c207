/*
 * Race mode of GameType: keeps laps, best lap, finish time and forfeit per player in
 * PlayerRaceInfo and orders players with ClassificationCompare. Possessed cars are registered with
 * the checkpoint manager; once all cars are spawned, the manager's start, lap and finish callbacks
 * are pointed at a new "Race event handler" object holding this game. Each Update rebuilds the
 * classification and gives every car behind the leader a bonus that grows with its place. Wrecked
 * cars with laps left respawn after five seconds at the last completed checkpoint, and the local
 * player's finish ends the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;

namespace MELDENEX
{

public class RaceGame : GameType
{
    public int numLaps
    {
        get;
        private set;
    }

    RacingLinesBehaviour m_racingLines;
    BaseCheckpointManager m_checkpoints;
    /// <summary>
    /// Set in AllCarsSpawned; from then AllowBecomeActive refuses new active players.
    /// </summary>
    bool m_raceStarted;

    // Comparison method for ordering players during the race
    int ClassificationCompare ( PlayerInfo a, PlayerInfo b )
    {
        PlayerRaceInfo infoA = (PlayerRaceInfo)a;
        PlayerRaceInfo infoB = (PlayerRaceInfo)b;
        // Forfeited players sort after everyone else; between two forfeits the later m_finishTime
        // ranks first, since Forfeited stamps the time of quitting.
        if ( infoA.m_forfeited && !infoB.m_forfeited )
        {
            return 1;
        }
        if ( !infoA.m_forfeited && infoB.m_forfeited )
        {
            return -1;
        }
        if ( infoA.m_forfeited )
        {
            return infoB.m_finishTime.CompareTo( infoA.m_finishTime );
        }
        // Finishers rank by earlier time, e.g. 62.0 before 65.5, and ahead of anyone still racing;
        // a finish time of zero means not finished.
        if ( infoA.m_finishTime > 0.0f && infoB.m_finishTime > 0.0f )
        {
            return infoA.m_finishTime.CompareTo( infoB.m_finishTime );
        }
        if ( infoA.m_finishTime > 0.0f )
        {
            return -1;
        }
        if ( infoB.m_finishTime > 0.0f )
        {
            return 1;
        }
        // Without a checkpoint manager, players still racing compare as equal.
        if ( m_checkpoints == null )
        {
            return 0;
        }
        int nsectors = m_checkpoints.checkpoints.Count;
        GameObject carA = GetCar( infoA.m_Id );
        GameObject carB = GetCar( infoB.m_Id );
        VehicleInterface viA = ProRacingAI.GetVehicleInterface( carA.rigidbody );
        VehicleInterface viB = ProRacingAI.GetVehicleInterface( carB.rigidbody );
        int lapA = m_checkpoints.GetCurrentLap( viA );
        int lapB = m_checkpoints.GetCurrentLap( viB );
        int sectorA = m_checkpoints.GetLastCompletedSector( viA );
        int sectorB = m_checkpoints.GetLastCompletedSector( viB );
        // With the final sector completed, the lap is counted one lower, e.g. with 8 sectors lap 3
        // and sector 7 compare as lap 2, sector 7, behind a car on lap 3, sector 0.
        if ( sectorA == nsectors - 1 )
        {
            lapA--;
        }
        if ( sectorB == nsectors - 1 )
        {
            lapB--;
        }
        // A higher lap ranks first, then a later completed sector, then a larger track percentage
        // from the AI projection; returning 1 puts a after b.
        if ( lapA < lapB )
        {
            return 1;
        }
        if ( lapA > lapB )
        {
            return -1;
        }
        if ( sectorA < sectorB )
        {
            return 1;
        }
        if ( sectorA > sectorB )
        {
            return -1;
        }
        float projLapA = viA.GetProRacingAI().CalculateTrackPercentage( carA.transform.position );
        float projLapB = viB.GetProRacingAI().CalculateTrackPercentage( carB.transform.position );
        if ( projLapA < projLapB )
        {
            return 1;
        }
        if ( projLapA > projLapB )
        {
            return -1;
        }
        return 0;
    }

    protected override PlayerInfo NewPlayerInfo ( int playerId )
    {
        return new PlayerRaceInfo( playerId );
    }

    // Inits racing specific settings
    public override void Init ( GameTypeHandler behaviour, GameData settings )
    {
        base.Init( behaviour, settings );
        numLaps = settings.m_laps;
        m_raceStarted = false;
    }

    protected override void PlayerPossessedCar ( int playerId, GameObject car )
    {
        ((PlayerRaceInfo)GetPlayerInfo( playerId )).m_inRace = true;
        VehicleInterface viCar = ProRacingAI.GetVehicleInterface( car.rigidbody );
        // Fetched lazily here and again in AllCarsSpawned, whichever runs first.
        m_checkpoints = m_checkpoints ?? BaseCheckpointManager.instance;
        // Check whether we've replaced the vehicle for an existing player, and call the appropriate
        // method in checkpoint manager
        if ( vehicleToId.ContainsValue( playerId ) )
        {
            // Finds this player's previous vehicle by its value and removes that entry before the
            // base call, so the manager swaps vehicles instead of adding a second one.
            VehicleInterface viOld = null;
            foreach ( var pair in vehicleToId )
            {
                if ( pair.Value == playerId )
                {
                    viOld = pair.Key;
                    break;
                }
            }
            vehicleToId.Remove( viOld );
            m_checkpoints.ReplaceVehicle( viOld, viCar );
        }
        else
        {
            // Add the vehicle to the checkpoint manager
            m_checkpoints.AddVehicle( viCar );
        }
        base.PlayerPossessedCar( playerId, car );
        // Only cars possessed once startTime is positive get their Ghost activated; cars placed
        // before the start do not.
        if ( startTime > 0.0f )
        {
            car.GetComponent<Ghost>().Activate( 5 );
        }
    }

    protected override void CarDestroyed ( int playerId )
    {
        base.CarDestroyed( playerId );
        ((PlayerRaceInfo)GetPlayerInfo( playerId )).m_inRace = false;
    }

    protected override bool AllowBecomeActive ( int playerId )
    {
        return !m_raceStarted;
    }

    protected override Transform FindSpawnPoint ( int playerId )
    {
        if ( CurrentGameData.m_type != GameData.Type.Championship )
        {
            return base.FindSpawnPoint( playerId );
        }
        int[] positions = CurrentGameData.m_playerData[playerId].m_position;
        int currentTournamentPos = positions[positions.Length - 1];
        // The championship grid reverses the last tournament position: with 6 players, position 0
        // takes spawnPoints[5] and position 5 takes spawnPoints[0].
        return spawnPoints[CurrentGameData.m_playerData.Count - currentTournamentPos - 1];
    }

    // Get the location when a player needs to respawn
    protected override void GetSoftRespawnLocation ( int playerId, out Vector3 position, out Quaternion rotation, out bool ghost )
    {
        VehicleInterface viCar = ProRacingAI.GetVehicleInterface( GetCar( playerId ).rigidbody );
        int sectorId = m_checkpoints.GetLastCompletedSector( viCar );
        if ( sectorId < 0 )
        {
            // We haven't completed a sector yet, so spawn at the initial starting position
            base.GetSoftRespawnLocation( playerId, out position, out rotation, out ghost );
            return;
        }
        // Respawn after the last completed sector
        Collider checkpoint = m_checkpoints.checkpoints[sectorId];
        position = checkpoint.transform.position;
        // Checkpoint respawns are raised one unit and always report ghost as true; before any
        // sector, the base location and ghost flag are used.
        position.y += 1f;
        rotation = checkpoint.transform.rotation;
        ghost = true;
    }

    // Triggers the race to start
    protected override void AllCarsSpawned ()
    {
        base.AllCarsSpawned();
        GameObject handlerObject = new GameObject( "Race event handler" );
        var eventHandler = handlerObject.AddComponent<RaceEventHandler>();
        eventHandler.m_game = this;
        m_checkpoints = m_checkpoints ?? BaseCheckpointManager.instance;
        // Routes the manager's start, lap and finish callbacks by name to the new handler object
        // and passes it the lap count.
        m_checkpoints.laps = numLaps;
        m_checkpoints.raceStartEvent = new EventCallback( eventHandler.gameObject, "RaceStarted" );
        m_checkpoints.lapCompletedEvent = new EventCallback( eventHandler.gameObject, "LapCompleted" );
        m_checkpoints.raceCompletedEvent = new EventCallback( eventHandler.gameObject, "RaceCompleted" );
        m_raceStarted = true;
    }

    public override void GetClassification ( ref PlayerInfo[] classification )
    {
        int nPlayers = 0;
        foreach ( PlayerInfo pi in allPlayerInfo )
        {
            if ( ((PlayerRaceInfo)pi).m_inRace && GetCar( pi.m_Id ) != null )
            {
                nPlayers++;
            }
        }

        // An array of matching length keeps its entries and is only re-sorted; otherwise it is
        // resized and refilled with players in the race who have a car.
        if ( classification == null || classification.Length != nPlayers )
        {
            System.Array.Resize( ref classification, nPlayers );
            int idx = 0;
            foreach ( PlayerInfo pi in allPlayerInfo )
            {
                if ( ((PlayerRaceInfo)pi).m_inRace && GetCar( pi.m_Id ) != null )
                {
                    classification[idx++] = pi;
                }
            }
        }

        // Sorted best first, so index 0 is the leader.
        System.Array.Sort( classification, ClassificationCompare );
    }

    public override void Update ( float deltaTime )
    {
        base.Update( deltaTime );
        // Implements rubber-banding (well, rubber-banding is overkill, "fair band" is a more apt description)
        PlayerInfo[] drivers = new PlayerInfo[0];
        // A fresh empty array forces a full rebuild each frame whenever anyone is racing.
        GetClassification( ref drivers );
        // Get all cars
        CarControl[] playerCars = System.Array.ConvertAll( drivers, ( PlayerInfo pi ) => GetCar( pi.m_Id ).GetComponent<CarControl>() );
        // The leader gets no bonus, and all cars behind him get an advantage that increases with their
        // position behind the leader
        // We need to double check that we have cars, since possibly we're still in a menu, or something
        if ( playerCars.Length > 0 )
        {
            // The leader's modifiers are removed every frame, so a car that takes the lead loses
            // its bonus.
            playerCars[0].maxSpeed.RemoveModifier( this );
            playerCars[0].motorPerformancePeak.RemoveModifier( this );
        }
        for ( int i = 1; i < playerCars.Length; i++ )
        {
            // The same factor scales max speed and motor peak, e.g. third place (i of 2) gets
            // 1.03; places from index 30 on fall through to 1.0.
            float modifier = 1f;
            switch ( i )
            {
                case 1:
                    modifier = 1.02f;
                    break;
                case 2:
                    modifier = 1.03f;
                    break;
                case 3:
                    modifier = 1.04f;
                    break;
                case 4:
                case 5:
                    modifier = 1.05f;
                    break;
                case 6:
                case 7:
                    modifier = 1.06f;
                    break;
                case 8:
                case 9:
                    modifier = 1.08f;
                    break;
                case 10:
                case 11:
                case 12:
                case 13:
                    modifier = 1.1f;
                    break;
                case 14:
                case 15:
                case 16:
                case 17:
                    modifier = 1.13f;
                    break;
                case 18:
                case 19:
                case 20:
                case 21:
                    modifier = 1.15f;
                    break;
                case 22:
                case 23:
                case 24:
                case 25:
                    modifier = 1.18f;
                    break;
                case 26:
                    modifier = 1.2f;
                    break;
                case 27:
                    modifier = 1.21f;
                    break;
                case 28:
                    modifier = 1.23f;
                    break;
                case 29:
                    modifier = 1.25f;
                    break;
            }
            playerCars[i].maxSpeed.SetModifier( this, modifier );
            playerCars[i].motorPerformancePeak.SetModifier( this, modifier );
        }
    }

    protected override void CarWrecked ( int wreckedId, GameObject wreckedCar, int? wreckerId, GameObject wreckerCar )
    {
        base.CarWrecked( wreckedId, wreckedCar, wreckerId, wreckerCar );
        PlayerRaceInfo player = (PlayerRaceInfo)GetPlayerInfo( wreckedId );
        // Only players with laps left get a replacement car; one who has completed every lap stays
        // wrecked.
        if ( player.m_completedLaps < numLaps )
        {
            handler.StartCoroutine( NewCarTimer( wreckedId ) );
        }
    }

    // Spawn another car for the player after five seconds
    IEnumerator NewCarTimer ( int playerId )
    {
        yield return new WaitForSeconds( 5.0f );
        Respawn( playerId );
    }

    public override void Respawn ( int playerId )
    {
        // A timer that fires after the game has ended does nothing.
        if ( gameEnded )
        {
            return;
        }
        Vector3 position;
        Quaternion rotation;
        bool ghost;
        // The location is read before DestroyCar because GetSoftRespawnLocation needs the current
        // car's rigidbody.
        GetSoftRespawnLocation( playerId, out position, out rotation, out ghost );
        DestroyCar( playerId );
        SpawnCar( playerId, position, rotation );
    }

    protected override void Forfeited ( int playerId )
    {
        PlayerRaceInfo player = (PlayerRaceInfo)GetPlayerInfo( playerId );
        // If this player forfeited during the race, set the finish time, since we want that info for the classification
        if ( player.m_finishTime < float.Epsilon )
        {
            player.m_finishTime = Time.time;
        }
        base.Forfeited( playerId );
    }

    protected override void StartGiven ()
    {
        base.StartGiven();
        // All cars (i.e. drivers), start at the same time
        foreach ( PlayerRaceInfo driver in allPlayerInfo )
        {
            driver.m_startTime = Time.time;
        }
    }

    public void RaceStarted ( RaceStartEvent ev )
    {
        // Race start
    }

    public void LapCompleted ( LapCompletedEvent ev )
    {
        // vehicleToId maps the reporting vehicle back to its player.
        PlayerRaceInfo player = (PlayerRaceInfo)GetPlayerInfo( vehicleToId[ev.vehicle] );
        if ( player.m_forfeited )
        {
            return;
        }
        player.m_completedLaps++;
        // A negative m_bestLap means no lap yet, so the first lap time is taken as is.
        player.m_bestLap = player.m_bestLap < 0 ? ev.lapTime : Mathf.Min( player.m_bestLap, ev.lapTime );
    }

    public void RaceCompleted ( RaceCompletedEvent ev )
    {
        PlayerRaceInfo player = (PlayerRaceInfo)GetPlayerInfo( vehicleToId[ev.vehicle] );
        // Forfeited players ignore later finish reports and keep the time Forfeited stamped.
        if ( player.m_forfeited )
        {
            return;
        }
        player.m_finishTime = Time.time;
        // The finisher is braked and turned into a spectator; only the local player's finish calls
        // EndGame.
        ForceBrakes( ev.vehicle.GetGameObject(), true );
        BecomeSpectator( player.m_Id );
        if ( player.m_Id == localPlayerId )
        {
            EndGame();
        }
    }
}

}
