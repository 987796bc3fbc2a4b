/*
 * ScriptableObject describing one stage by build index and clue file; its score data is read live
 * from the inventory.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Setups.Stages
{
    [CreateAssetMenu(menuName = "Stages/Stage")]
    public class Stage : ScriptableObject
    {
        [ValueDropdown(nameof(StageToBuildIndex))]
        public int buildIndex;
        public ClueFile clueFile;

        public StageScoreData scoreData
        {
            get
            {
                var inventory = Dependency.GetInventory();
                // Inventory records are matched by levelIndex; a stage with no record falls back
                // to StageScoreData.GetEmpty for this build index.
                var index = Array.FindIndex(inventory.stageData, data => data.levelIndex == buildIndex);
                if (index >= 0)
                    return inventory.stageData[index];

                return StageScoreData.GetEmpty(buildIndex);
            }
        }

        public bool completed => scoreData.finished;

        private static ValueDropdownList<int> StageToBuildIndex()
        {
            return new ValueDropdownList<int>();
        }
    }
}
