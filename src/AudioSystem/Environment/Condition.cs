/*
 * Serializable true/false checks that EnvironmentSound evaluates before playing. Two query the
 * scene, for living zombies or a raven, each gated by its own flag. And/Or nodes combine two
 * sub-conditions into a tree.
 */
using System;
using System.Linq;
using Entities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AudioSystem.Environment
{
    [Serializable]
    public abstract class Condition
    {
        public abstract bool IsValid();
    }

    public class ZombieCondition : Condition
    {
        public bool hasZombieAlive = false;

        public override bool IsValid()
        {
            var somebodyAlive = UnityEngine.Object.FindObjectsOfType<Zombie>()
                                    .Any(zombie => !zombie.isDead);
            // False whenever the flag is off, even if zombies are alive.
            return hasZombieAlive && somebodyAlive;
        }
    }

    public class RavenCondition : Condition
    {
        public bool hasRavenOnScene = false;

        public override bool IsValid()
        {
            // The found Raven is turned into a bool by Unity's object existence test.
            return hasRavenOnScene && UnityEngine.Object.FindObjectOfType<Raven>();
        }
    }

    public class AndCondition : Condition
    {
        public Condition a;
        public Condition b;

        public override bool IsValid()
        {
            if (a != null && b != null)
                return a.IsValid() && b.IsValid();

            return false;
        }
    }

    public class OrCondition : Condition
    {
        public Condition a;
        public Condition b;

        public override bool IsValid()
        {
            if (a != null && b != null)
                return a.IsValid() || b.IsValid();

            // If either operand is unset, Or passes, while AndCondition fails in the same case.
            return true;
        }
    }
}
