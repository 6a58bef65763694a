using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Issue 7: the Director's clock, the timeline graph that plans the days, and what its events and
    // the dawn and dusk set off.
    public class DayNightTests : WorldTest
    {
        void RunUntilDate(float date) => RunUntil(() => Now >= date, (date - Now) * director.secondsPerInGameHour + 2f, "the clock at " + date);

        static List<TimelineEvent> Events => director.GetComponentsInChildren<TimelineEvent>(true).ToList();

        static Color Preset(string name) => Resources.Load<BlenderState3>("Blender/" + name).ambientColor.value;

        static bool Playing(string track) => Controllers.audioController.GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == track);

        [Fact]
        public void TheClockTurnsDayAndNightAndRollsOverTheDays()
        {
            int dawns = 0, dusks = 0;
            Kingdom.KingdomEvent dawn = () => dawns++, dusk = () => dusks++;
            Kingdom.OnDayStart += dawn;
            Kingdom.OnDayEnd += dusk;
            try
            {
                StartDay();
                var counter = Controllers.game.textOverlay.dayCounter;
                float time = Time.time, hour = director.currentTime;

                RunUntil(() => kingdom.isDaytime, 40f, "dawn");
                // An hour takes secondsPerInGameHour; dawn is at dayStart.
                Assert.InRange((Time.time - time) / director.secondsPerInGameHour, kingdom.dayStart - hour - 0.05f, kingdom.dayStart - hour + 0.05f);
                Assert.Equal(1, dawns);
                Assert.True(kingdom.isSafe);
                Assert.True(string.IsNullOrEmpty(counter.text));
                Assert.Equal(0f, counter.shownAlpha);

                // An archer in the kingdom at dusk is posted at an outer wall.
                SkipTo(kingdom.dayEnd - 0.2f);
                var archer = Spawn<Archer>(Controllers.holder.archerPrefab, Blocks.CampfireX);
                RunUntil(() => !kingdom.isDaytime, 2f, "dusk");
                Assert.InRange(director.currentTime, kingdom.dayEnd, kingdom.dayEnd + 0.05f);
                Assert.Equal(1, dusks);
                Assert.False(kingdom.isSafe);
                var walls = new[] { kingdom.leftOuterWall.transform.position.x, kingdom.rightOuterWall.transform.position.x };
                RunUntil(() => walls.Any(x => Mathf.Abs(archer.transform.position.x - x) < 2.5f), 20f, "the archer at a wall");

                SkipTo(23.9f);
                RunUntil(() => director.currentDay == 1, 2f, "midnight");
                Assert.InRange(director.currentTime, 0f, 0.05f);
                SkipTo(24 + kingdom.dayStart - 0.1f);
                RunUntil(() => kingdom.isDaytime, 2f, "the second dawn");
                Assert.Equal(2, dawns);
                Assert.True(kingdom.isSafe);
                Assert.Equal("ii", counter.text);
                Assert.Equal(1, Controllers.achievementController.counters[(int)AchievementController.Counter.Day]);
                // The counter fades in, then out.
                Host.Run(0.5f);
                Assert.Equal(1f, counter.shownAlpha);
                Host.Run(11f);
                Assert.Equal(0f, counter.shownAlpha);
                Assert.Empty(exceptions);
            }
            finally
            {
                Kingdom.OnDayStart -= dawn;
                Kingdom.OnDayEnd -= dusk;
            }
        }

        [Fact]
        public void TheTimelineGraphAddsEachDayWhenTheDirectorNeedsIt()
        {
            StartDay();
            var graph = director.GetComponent<NodeCanvas.StateMachines.FSMOwner>();

            // Day 0 is planned at the start, and the graph waits in its next state.
            Assert.False(director.needToAddDay);
            Assert.Equal("Day 1", graph.currentStateName);
            Assert.All(Events, e => Assert.True(e.date < 48f));
            Assert.Equal(4, Events.Count(e => e is TimelineEventPushBlenderState));

            SkipTo(24.1f);
            RunUntil(() => graph.currentStateName == "Day 2", 1f, "day 1 to be planned");
            Assert.False(director.needToAddDay);
            Assert.Equal(4, Events.Count(e => e is TimelineEventPushBlenderState && e.startDay == 1));

            SkipTo(48.1f);
            RunUntil(() => graph.currentStateName == "Day 3-5", 1f, "day 2 to be planned");
            // Day 2 brings the first wave: it spawns on one side, whose portal opens that morning.
            var wave = Assert.Single(Events.OfType<TimelineEventSpawnWave>());
            var open = Assert.Single(Events.OfType<TimelineEventOpenPortal>());
            Assert.Equal(2, wave.startDay);
            Assert.Equal(wave.side, open.side);
            Assert.Equal(kingdom.dayStart, open.startTime);

            // The director keeps its events in date order (the children read in firing order).
            Host.Step();
            var pending = director.GetComponentsInChildren<TimelineEvent>().Select(e => e.date).ToList();
            Assert.Equal(pending.OrderBy(d => d), pending);

            // A track event without its clip shows no end.
            var track = new GameObject().AddComponent<TimelineEventPlayTrack>();
            track.startTime = 6f;
            Assert.Equal(HelperFunctions.TimeToString(6f) + "-->", track.TimeSpan());
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TimelineEventsBlendTheLightOpenThePortalSendTheWaveAndCallItBack()
        {
            StartDay();
            NoLooseCoins();

            // The night preset has blended in before dawn.
            SkipTo(26f);
            RunUntilDate(26f + 9f / director.secondsPerInGameHour);
            AssertColor(Preset("Night"), Controllers.blender.state.ambientColor.value);

            // Day 2 has a wave: the portal on its side opens at the day's start, the morning
            // track starts at its anchor time and the day preset blends in.
            RunUntilDate(48 + kingdom.dayStart - 0.05f);
            var wave = Events.OfType<TimelineEventSpawnWave>().Single(e => e.startDay == 2);
            var portal = kingdom.ClosestSpawner(wave.side == Kingdom.Side.Left ? -1 : 1);
            Assert.True(portal.portal.alpha < 1f);
            RunUntilDate(48 + kingdom.dayStart + 0.2f);
            Assert.InRange(portal.portal.alpha, 1.9f, 2f);
            RunUntilDate(48 + 6.4f);
            Assert.False(Playing("Morning"));
            RunUntilDate(48 + 6.6f);
            Assert.True(Playing("Morning"));
            RunUntilDate(48 + 9f);
            AssertColor(Preset("Day"), Controllers.blender.state.ambientColor.value);

            // The wave leaves its side's portal at the hour that brings it to the border at
            // timeAtCastle (03:00 the next day).
            var day = Resources.Load<Day>("Days/Skirmish");
            float travel = Controllers.enemyController.GetWaveTravelTime(wave.wave, portal.transform.position.x, 2);
            Assert.Equal(day.timeAtCastle + 24f, wave.startTime + travel, 3);
            SkipTo(wave.date - 0.05f);
            Assert.Empty(All<Enemy>());
            RunUntil(() => All<Enemy>().Length > 0, 2f + Controllers.enemyController.waveSpawnWindow, "the wave");
            Assert.True(Now >= wave.date);
            Assert.All(All<Enemy>(), e => Assert.InRange(e.transform.position.x, portal.transform.position.x - 1f, portal.transform.position.x + 1f));
            Host.Run(Controllers.enemyController.waveSpawnWindow + 0.5f);
            var enemies = All<Enemy>();
            Assert.Equal(Controllers.enemyController.GetEnemies(wave.wave, 2).Count, enemies.Length);
            Assert.True(Controllers.enemyController.wavesAttacking);

            // At dawn the enemies still attack, so the realm stays unsafe; at retreatAt they go
            // back through their portal and it is safe again.
            SkipTo(72 + kingdom.dayStart - 0.05f);
            RunUntil(() => kingdom.isDaytime, 2f, "dawn");
            Assert.False(kingdom.isSafe);
            RunUntilDate(72 + day.retreatAt + 0.01f);
            Host.Step();
            Assert.All(enemies, e => Assert.True(e.orderedToRetreat));
            Assert.False(Controllers.enemyController.wavesAttacking);
            Assert.True(kingdom.isSafe);
            RunUntil(() => All<Enemy>().Length == 0, 40f, "the enemies gone home");
            Assert.Empty(exceptions);
        }

        [Fact]
        public void SkippingTimeMovesTheClockAndFiresWhatFellDueOnePerFrameInDateOrder()
        {
            StartDay();
            var panel = One<DevPanelDirector>();
            float hour = director.currentTime;
            panel.SkipHour();
            Assert.Equal(hour + 1f, director.currentTime, 3);

            // A day later every event of day 0 is due; they fire one a frame, earliest first, and
            // events of equal date in the order they were added (day 0's retreat before day 1's
            // day preset, both at 07:00).
            panel.SkipDay();
            panel.SkipDay();
            var fired = new List<TimelineEvent>();
            for (int frame = 0; frame < 40; frame++)
            {
                var before = Events.Where(e => !e.gameObject.activeSelf).ToList();
                Host.Step();
                var now = Events.Where(e => !e.gameObject.activeSelf).Except(before).ToList();
                Assert.True(now.Count <= 1, "more than one event in a frame");
                fired.AddRange(now);
            }
            Assert.Equal(2, director.currentDay);
            Assert.Equal(fired.Select(e => e.date).OrderBy(d => d), fired.Select(e => e.date));
            Assert.All(Events, e => Assert.Equal(e.date < Now, fired.Contains(e)));
            int retreat = fired.FindIndex(e => e is TimelineEventRetreatTrolls && e.startDay == 1);
            int dayPreset = fired.FindIndex(e => e is TimelineEventPushBlenderState b && b.startDay == 1 && b.state.name == "Day");
            Assert.Equal(fired[retreat].date, fired[dayPreset].date);
            Assert.True(retreat >= 0 && retreat < dayPreset);
            Assert.Empty(exceptions);
        }

        // Rule: an arrival at or before noon is the next day's, so the wave leaves the evening before;
        // a later arrival is the same day's.
        [Fact]
        public void AWaveDueBeforeNoonSpawnsTheEveningBefore()
        {
            StartPlaying();
            foreach (var name in new[] { "Skirmish", "Raid" })
            {
                var day = Resources.Load<Day>("Days/" + name);
                var wave = day.GenerateEvents(5).OfType<TimelineEventSpawnWave>().First();
                var portal = kingdom.ClosestSpawner(wave.side == Kingdom.Side.Left ? -1 : 1);
                float arrival = day.timeAtCastle <= 12f ? 6 * 24 + day.timeAtCastle : 5 * 24 + day.timeAtCastle;
                Assert.Equal(5, wave.startDay);
                Assert.Equal(arrival, wave.date + Controllers.enemyController.GetWaveTravelTime(day.wave, portal.transform.position.x, 5), 3);
                Assert.InRange(wave.startTime, 12f, 24f);
            }
        }

        // A track whose start falls before its anchor day's midnight plays in the evening before.
        [Fact]
        public void ATrackStartingBeforeMidnightPlaysTheEveningBefore()
        {
            StartPlaying();
            var day = ScriptableObject.CreateInstance<Day>();
            day.tracks = new List<Day.TrackPlay> { new Day.TrackPlay { anchorTime = 1f, trackAnchorInSeconds = 2f * director.secondsPerInGameHour,
                track = Controllers.holder.namedClips[0].clip } };
            var track = day.GenerateEvents(5).OfType<TimelineEventPlayTrack>().Single();
            Assert.Equal(4 * 24 + 23f, track.date, 3);
        }
    }
}
