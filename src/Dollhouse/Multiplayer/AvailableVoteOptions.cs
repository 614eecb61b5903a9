/*
 * Defines serializable vote choices, each carrying one setting value, and a container that keeps a
 * separate list for each kind of choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Multiplayer
{
    [Serializable]
    public class SizeVoteOption : BaseVoteOption
    {
        /// <summary>
        /// Range only limits the Inspector slider to 6–70; values assigned from code are not
        /// checked.
        /// </summary>
        [Range(6, 70)]
        public int size;
    }

    [Serializable]
    public class TokenVoteOption : BaseVoteOption
    {
        [Range(0, 50)]
        public int amount;
    }

    [Serializable]
    public class TimeVoteOption : BaseVoteOption
    {
        [Range(7, 60)]
        public float durationInMinutes;
    }

    [Serializable]
    public class AvailableVoteOptions
    {
        /// <summary>
        /// Each list starts empty rather than null, so it can be iterated before any options are
        /// added.
        /// </summary>
        public List<ThemeVoteOption> themeOptions = new List<ThemeVoteOption>();
        public List<SizeVoteOption> sizeOptions = new List<SizeVoteOption>();
        public List<TokenVoteOption> tokenOptions = new List<TokenVoteOption>();
        public List<TimeVoteOption> timeOptions = new List<TimeVoteOption>();
    }
}
