/*
 * Serializable record for one achievement: its logic asset with string arguments, an integer
 * bound, and credit, gold and XP rewards; platformId returns only the Google Play id.
 */
using System;
using UnityEngine;

namespace MELDENEX
{

[Serializable]
public class Achievement
{
    public string m_name;
    [SerializeField] private string m_googlePlayId;
    [SerializeField] private string m_gameCenterId;
    public int m_highBound;
    public AchievementLogic m_logic;
    public string[] m_logicArguments;
    public int m_creditsReward;
    public int m_goldReward;
    public int m_xpReward;

    public string platformId { get { return m_googlePlayId; } }
}

}
