/*
 * Lets a board person die and lets its turn be rewound. OnStoreTurnData writes its position,
 * rotation, death flag and animator parameters into the turn's Hashtable, and OnRewindTurn reads
 * the same keys back. Both call the Entity base first, so the base data is handled in the same
 * order both ways. Animator parameters are stored under an "animator " prefix, and only the bool,
 * int and float kinds are kept.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A person on the board, player or zombie: it can die, and its turn data holds its place, facing,
/// death and animator parameters.
/// </summary>
public class Human : Entity
{
    public BodyParts bodyParts;

    /// <summary>
    /// Set true by Die; a rewind writes back whatever value was stored, so it can become false
    /// again.
    /// </summary>
    public virtual bool isDead { get; protected set; }

    [Serializable]
    public class BodyParts
    {
        public Transform head;
    }

    public virtual void Die(GameObject origin)
    {
        isDead = true;
    }

    /// <summary>
    /// Stores every bool, int and float parameter of the Animator; triggers are skipped.
    /// </summary>
    protected void SaveAnimatorStates(Hashtable hashtable)
    {
        var animator = GetComponent<Animator>();
        if (animator == null)
            return;

        foreach (var parameter in animator.parameters)
        {
            // The prefix keeps a parameter from clashing with the other turn keys: a parameter
            // called isDead is stored as "animator isDead", not over "isDead".
            var key = AnimatorKey(parameter.name);
            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Bool:
                    hashtable[key] = animator.GetBool(parameter.name);
                    break;
                case AnimatorControllerParameterType.Int:
                    hashtable[key] = animator.GetInteger(parameter.name);
                    break;
                case AnimatorControllerParameterType.Float:
                    hashtable[key] = animator.GetFloat(parameter.name);
                    break;
            }
        }
    }

    /// <summary>
    /// Sets back the parameters stored by SaveAnimatorStates.
    /// </summary>
    protected void RestoreAnimatorStates(Hashtable hashtable)
    {
        var animator = GetComponent<Animator>();
        if (animator == null)
            return;

        foreach (var parameter in animator.parameters)
        {
            var key = AnimatorKey(parameter.name);
            // A parameter with no stored value, such as one added to the controller after the turn
            // was stored, keeps its current value.
            if (!hashtable.ContainsKey(key))
                continue;

            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(parameter.name, (bool)hashtable[key]);
                    break;
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(parameter.name, (int)hashtable[key]);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(parameter.name, (float)hashtable[key]);
                    break;
            }
        }
    }

    private static string AnimatorKey(string parameterName) => "animator " + parameterName;

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);

        hashtable["position"] = transform.position;
        hashtable["rotation"] = transform.rotation;
        hashtable["isDead"] = isDead;
        SaveAnimatorStates(hashtable);
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);

        // These casts need the keys written by OnStoreTurnData. A missing key gives null from the
        // Hashtable, and the unboxing cast then throws.
        transform.position = (Vector3)hashtable["position"];
        transform.rotation = (Quaternion)hashtable["rotation"];
        isDead = (bool)hashtable["isDead"];
        RestoreAnimatorStates(hashtable);
    }
}
