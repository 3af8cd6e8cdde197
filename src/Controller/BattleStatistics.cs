/*
 * Holds a battle's player and opponent, both settable, alongside a public UnityEngine.Time field.
 */
using MELROREN.Model;
using UnityEngine;

namespace MELROREN.Controller
{
    public class BattleStatistics
    {
        public BattleStatistics() { }

        public BattlePlayer Player { get; set; }
        public BattlePlayer Opponent { get; set; }

        public UnityEngine.Time time;

    }
}
