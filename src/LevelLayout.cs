/*
 * Chooses which LevelBlocks a level contains and in what order. Generate zeroes every pool
 * counter, then randomly picks blocks still under a pool minimum. Next it adds any placeable block
 * until the summed widths reach the requested width, and finally sorts placements by signed
 * position. AddBlock turns a block's side setting and distance range into that position, negative
 * meaning left of center, and bumps its pools, which limits later picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Several blocks may list the same pool, and they then share one count and one cap.
/// </summary>
public class LevelBlockPool : MonoBehaviour {
  [HideInInspector]
  public int currentCount = 0;

  public int minCount = 1;

  public int maxCount = 1;
}

public class LevelBlockPlacement {
  public LevelBlock block;
  public float position;
  public LevelBlockPlacement(LevelBlock b, float p) {
    block    = b;
    position = p;
  }
}

public class LevelLayout {
  public List<LevelBlock>          blocks;
  public List<LevelBlockPlacement> layout;

  public LevelLayout(List<LevelBlock> availableBlocks) {
    blocks = availableBlocks;
  }

  void Reset() {
    foreach(LevelBlock block in blocks) {
      foreach(LevelBlockPool pool in block.AllPools()) {
        pool.currentCount = 0;
      }
    }

    layout = new List<LevelBlockPlacement>();
  }

  /// <summary>
  /// Integer Random.Range excludes the upper bound. Both callers check that the list is non-empty
  /// first.
  /// </summary>
  LevelBlock Pick(List<LevelBlock> options) {
    return options[UnityEngine.Random.Range(0, options.Count)];
  }

  void AddBlock(LevelBlock block) {
    int sign = 1;
    if(block.side == LevelBlockSide.Left) {
      sign = -1;
    } else if(block.side == LevelBlockSide.Any) {
      sign = (UnityEngine.Random.value < 0.5) ? -1 : 1;
    } else if(block.side == LevelBlockSide.Distribute) {
      // Distribute sends the copy to the side holding fewer copies of this block, and picks at
      // random on a tie.
      int numLeft  = layout.Count(p => (p.block == block && p.position < 0));
      int numRight = layout.Count(p => (p.block == block && p.position > 0));

      if(numLeft < numRight) {
        sign = -1;
      } else if(numLeft == numRight && UnityEngine.Random.value < 0.5) {
        sign = -1;
      }
    }

    float roll;
    if(block.maximizeMutualDistance) {
      float bestFitness = float.NegativeInfinity;
      var similarInLevel = layout.Where(p => p.block == block);

      roll = UnityEngine.Random.Range(block.minDistance, block.maxDistance) * sign;
      if(similarInLevel.Count() > 0) {
        // Keeps the candidate farthest from its nearest same-block placement: with existing -0.2
        // and 0.6, candidate 0.9 scores 0.3 and 0.1 scores 0.3.
        for(int i=0; i < 10; i++) {
          float candidate = UnityEngine.Random.Range(block.minDistance, block.maxDistance) * sign;
          float fitness = similarInLevel.Min(p => Mathf.Abs(p.position - candidate));
          if(fitness > bestFitness) {
            roll = candidate;
            bestFitness = fitness;
          }
        }
      }
    } else {
      roll = UnityEngine.Random.Range(block.minDistance, block.maxDistance) * sign;
    }

    foreach(LevelBlockPool pool in block.AllPools()) {
      pool.currentCount++;
    }

    layout.Add(new LevelBlockPlacement(block, roll));
  }

  public bool Generate(int minLevelWidth) {
    Reset();
    
    List<LevelBlock> requiredBlocks = blocks.Where(b => b.RequiresPlace()).ToList();
    while(requiredBlocks.Count > 0) {
      AddBlock(Pick(requiredBlocks));
      requiredBlocks = blocks.Where(b => b.RequiresPlace()).ToList();
    }

    // Required blocks already count toward the width. Returns false when no block can be placed
    // before the width is met.
    while(layout.Sum(p => p.block.GetWidth()) < minLevelWidth) {
      List<LevelBlock> possible = blocks.Where(b => b.CanPlace()).ToList();
      if(possible.Count == 0) {
        Debug.LogWarning("Level is not finished, but no blocks remaining");
        return false;
      }
      AddBlock(Pick(possible));
    }
    
    // Sorting signed positions puts left-side blocks first, e.g. -0.8, -0.1, 0.4.
    layout = layout.OrderBy(p => p.position).ToList();

    string message = "Generated Level: ";
    foreach(LevelBlockPlacement place in layout) {
      // Position -0.37 logs as 37, without its side.
      message += String.Format("\n{0:00} -- {1}", Mathf.Abs(place.position * 100), place.block.name);
    }
    Debug.Log(message);
    
    return true;
  }

  public List<LevelBlock> GetBlocks() {
    return layout.Select(p => p.block).ToList();
  }
}
