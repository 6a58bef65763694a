/*
 * A ScriptableObject describing one in-game day. GenerateEvents turns it into timeline event
 * components, each on its own new GameObject. The output is four sky-state transitions, a spawn
 * and a portal-opening event per wave side when a wave is set, a troll retreat, one event per
 * music track, and an end-game event when endGame is set. Afterwards every event's startDay is
 * shifted by the given day and its GameObject is named from its time span and info. Several
 * builders convert seconds to in-game hours through the director's secondsPerInGameHour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Day : ScriptableObject
{
    [Header("Presets")]
    public BlenderStateTransition dawn;
    public BlenderStateTransition day;
    public BlenderStateTransition evening;
    public BlenderStateTransition night;

    [Header("Enemies")]
    public Wave wave;
    [TimeOfDay]
    public float timeAtCastle;
    [TimeOfDay]
    public float retreatAt;

    [Header("Options")]
    public bool endGame;

    [Header("Music")]
    public List<TrackPlay> tracks;

    [Serializable]
    public struct TrackPlay
    {
        [TimeOfDay]
        public float anchorTime;
        public float trackAnchorInSeconds;
        public AudioClip track;

        /// <summary>
        /// Returns the in-game hour at which the clip ends, given that it starts
        /// trackAnchorInSeconds before anchorTime. For example, 10 s per hour, anchor 6, a 20 s
        /// offset and a 60 s clip give 6 − 2 + 6 = 10. The result is not wrapped to 24.
        /// </summary>
        public float GetEndTime()
        {
            Director director = Controllers.director;
            float offsetTime = trackAnchorInSeconds / director.secondsPerInGameHour;
            return anchorTime - offsetTime + track.length / director.secondsPerInGameHour;
        }
    }

    [Serializable]
    public struct BlenderStateTransition
    {
        [TimeOfDay]
        public float startTime;
        [TimeOfDay]
        public float endTime;
        public BlenderState3 state;
    }

    [TextArea]
    public string notes;

    public List<TimelineEvent> GenerateEvents(int startDay)
    {
        List<TimelineEvent> e = new List<TimelineEvent>();

        e.Add(EventForTransition(dawn));
        e.Add(EventForTransition(day));
        e.Add(EventForTransition(evening));
        e.Add(EventForTransition(night));

        if (wave != null)
            e.AddRange(EventsWave(wave, startDay));
        // The retreat is added even when there is no wave.
        e.Add(EventRetreat());

        foreach (TrackPlay trackPlay in tracks)
            e.Add(EventPlayTrack(trackPlay));

        if (endGame)
            e.Add(EventEndGame());

        // Builders set startDay as an offset from this day, for example +1 for the retreat and the
        // day count for tracks. Adding startDay here turns those offsets into absolute days.
        foreach (TimelineEvent ev in e)
        {
            ev.startDay += startDay;
            ev.gameObject.name = ev.TimeSpan() + " " + ev.Info();
        }

        return e;
    }

    /// <summary>
    /// Without spawnOnBothSides, a coin flip picks exactly one side. Each chosen side gets a spawn
    /// event and a portal-opening event.
    /// </summary>
    private List<TimelineEvent> EventsWave(Wave wave, int startDay)
    {
        var list = new List<TimelineEvent>();
        bool left, right;
        
        if (wave.spawnOnBothSides)
        {
            left = right = true;
        }
        else
        {
            left = UnityEngine.Random.value < 0.5f;
            right = !left;
        }
        
        if (left)
        {
            list.Add(EventWave(wave, Kingdom.Side.Left, startDay));
            list.Add(EventOpenPortal(Kingdom.Side.Left));
        }

        if (right)
        {
            list.Add(EventWave(wave, Kingdom.Side.Right, startDay));
            list.Add(EventOpenPortal(Kingdom.Side.Right));
        }

        return list;
    }

    private TimelineEventSpawnWave EventWave(Wave wave, Kingdom.Side side, int startDay)
    {
        int dir = side == Kingdom.Side.Left ? -1 : +1;

        // Prefers the nearest regular portal on that side, then falls back to an outer one or to
        // the other side.
        EnemySpawner spawn = Controllers.kingdom.ClosestSpawner(dir);
        if (spawn == null)
            spawn = Controllers.kingdom.ClosestSpawner(dir, includeOuter: true, checkOtherSideIfNoneFound: true);

        // Castle arrival hours of 12 or less count as the next day. For example, 3 becomes 27, and
        // a travel time of 5 from the spawner's x position gives a spawn start of 22.
        float timeAtSpawnPoint = timeAtCastle > 12 ? timeAtCastle : timeAtCastle + 24;
        float enemiesArrivalEventStart = timeAtSpawnPoint - Controllers.enemyController.GetWaveTravelTime(wave, spawn.transform.position.x, startDay);

        string t1 = HelperFunctions.TimeToString(HelperFunctions.Time24(timeAtSpawnPoint));
        string t2 = HelperFunctions.TimeToString(enemiesArrivalEventStart);
        Debug.LogFormat("Wave ({2}) on day {3} aiming at {0} will spawn at {1}.", t1, t2, side, startDay);

        var go = new GameObject();
        var e = go.AddComponent<TimelineEventSpawnWave>();
        e.type = TimelineEventType.SpawnWave;
        e.startTime = enemiesArrivalEventStart;
        e.side = side;
        e.wave = wave;
        e.targetDay = startDay;
        return e;
    }

    private TimelineEventOpenPortal EventOpenPortal(Kingdom.Side side)
    {
        var go = new GameObject();
        var e = go.AddComponent<TimelineEventOpenPortal>();
        e.type = TimelineEventType.OpenPortal;
        // Portals open at the kingdom's dayStart hour.
        e.startTime = Controllers.kingdom.dayStart;
        e.side = side;
        return e;
    }

    private TimelineEventPushBlenderState EventForTransition(BlenderStateTransition transition)
    {
        var go = new GameObject();
        var e = go.AddComponent<TimelineEventPushBlenderState>();
        e.type = TimelineEventType.PushBlenderState;
        e.startTime = transition.startTime;
        // The duration is endTime minus startTime in hours, so 18 to 20 gives 2. No wrap past
        // midnight is applied.
        e.transitionDuration = transition.endTime - transition.startTime;
        e.state = transition.state;
        return e;
    }

    private TimelineEventRetreatTrolls EventRetreat()
    {
        var go = new GameObject();
        var e = go.AddComponent<TimelineEventRetreatTrolls>();
        e.type = TimelineEventType.RetreatTrolls;
        // Scheduled for the following day at retreatAt.
        e.startDay++;
        e.startTime = retreatAt;
        return e;
    }

    private TimelineEventPlayTrack EventPlayTrack(TrackPlay track)
    {
        float inGameStartTimeOffset = track.trackAnchorInSeconds / Controllers.director.secondsPerInGameHour;
        float startTime = track.anchorTime - inGameStartTimeOffset;

        // For example, at 10 s per hour a 20 s anchor means 2 hours. An anchorTime of 1 then
        // starts at −1, which becomes 23, and floor(−1/24) = −1 moves the event to the previous
        // day.
        if (startTime < 0)
            startTime += 24;

        // Start times before midnight move the event to the day before, those of 24 or more to
        // later days; Time24 keeps the hour within the day.
        int daysToAdd = Mathf.FloorToInt((track.anchorTime - inGameStartTimeOffset) / 24);
        
        var go = new GameObject();
        var e = go.AddComponent<TimelineEventPlayTrack>();
        e.type = TimelineEventType.PlayTrack;
        e.startTime = HelperFunctions.Time24(startTime);
        e.startDay += daysToAdd;
        e.track = track.track;
        return e;
    }

    private TimelineEventEndGame EventEndGame()
    {
        var go = new GameObject();
        var e = go.AddComponent<TimelineEventEndGame>();
        e.type = TimelineEventType.EndGame;
        e.startTime = 23.95f; // Doesn't have to be a precise time
        return e;
    }
}
