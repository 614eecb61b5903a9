/*
 * Copies one upgrade menu's doodle list into another, and regroups the source menu's list by
 * category, giving each doodle a type on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class CopyUpgradeData : MonoBehaviour
{
    public Dollhouse.UpgradeMenuController source;
    public Dollhouse.UpgradeMenuController target;

    void Start()
    {

    }

    void Update()
    {

    }

    public void CopyValues()
    {
        if (source == null || target == null)
        {
            Debug.LogError("Missing source or target");
            return;
        }
        // The target gets its own list, so adding or removing entries on one menu leaves the other
        // menu's list as it was.
        target.playerDoodles = new List<Dollhouse.Doodle>(source.playerDoodles);
    }

    public void Reorder()
    {
        var alldoodles = source.playerDoodles;
        var standard = alldoodles.FindAll(d => d.description.Contains("Standard"));
        standard.ForEach(d => d.type = Dollhouse.Doodle.DoodleType.Standard);
        // Doodles whose texture name begins with a digit, such as "3_stairs", go into the level
        // group.
        var levels = alldoodles.FindAll(d => System.Text.RegularExpressions.Regex.IsMatch(d.menuTex.name, @"^\d+"));
        levels.ForEach(d => d.type = Dollhouse.Doodle.DoodleType.Levels);
        var achievements = alldoodles.Except(standard).Except(levels).ToList();
        achievements.ForEach(d => d.type = Dollhouse.Doodle.DoodleType.Achievements);
        // Rebuilds the list in group order: Standard, then Levels, then everything else. Union
        // keeps only the first occurrence of a doodle that falls into more than one group.
        var reList = standard.Union(levels).Union(achievements).ToList();
        source.playerDoodles = reList;
    }
}
