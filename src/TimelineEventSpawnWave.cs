/*
 * Timeline event that spawns a wave on one side with a target day, but only while the enemy
 * controller has waves enabled. The wave is saved by name and resolved through the holder when
 * loaded.
 */
using System;
using UnityEngine;

[Serializable]
internal class TimelineEventSpawnWaveData : TimelineEventData
{
	public Kingdom.Side side;
	public string waveName;
	public int targetDay;
}

public class TimelineEventSpawnWave : TimelineEvent
{
	public Kingdom.Side side;
	public Wave wave;
	public int targetDay;

	public override void ExecuteEvent(float currentSecondsPerInGameHour)
	{
        if (Controllers.enemyController.wavesEnabled)
        {
	        Controllers.enemyController.SpawnWave(wave, targetDay, side);
        }
	}
	
	public override string Info()
	{
		return string.Format("Spawn {0} on {1}", wave, side);
	}
	
	public override void ApplyData(object data)
	{
		base.ApplyData(data);
		
		TimelineEventSpawnWaveData typedData = (TimelineEventSpawnWaveData) data;
		side = typedData.side;
		wave = Controllers.holder.GetWave(typedData.waveName);
        
		// When the saved name resolves to no wave, the wave named Recovery is used instead, so a
		// loaded event still has a wave to spawn.
		if (wave == null)
		{
			wave = Controllers.holder.GetWave("Recovery");
		}

		targetDay = typedData.targetDay;
	}

	public override object RetrieveData(object instance = null)
	{
		TimelineEventSpawnWaveData typedData = new TimelineEventSpawnWaveData();
		base.RetrieveData(typedData);
		
		typedData.side = side;
		// Only the wave's name is stored, so loading depends on the holder knowing that name.
		typedData.waveName = Controllers.holder.GetWaveName(wave);
		typedData.targetDay = targetDay;
		
		return typedData;
	}
}
