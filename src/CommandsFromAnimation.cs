/*
 * Turns a single space-separated string into command arguments and lets callers subscribe by
 * command name. For example, "shake 2 fast" is raised as [shake, 2, fast], and On("shake") emits
 * [2, fast].
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

public class CommandsFromAnimation : MonoBehaviour {
    public event Action<string[]> OnCommandReceived;
    
    private void Command(string rawArgs) {
        var args = rawArgs.Split(' ');
        
        this.OnCommandReceived?.Invoke(args);
    }

    public IObservable<string[]> On(string command) {
        return OnCommandReceivedAsObservable(command);
    }

    public IObservable<string[]> OnCommandReceivedAsObservable(string command) {
        // Command names match case-insensitively. Each subscription attaches its own event handler
        // and detaches it when disposed.
        return Observable.FromEvent<string[]>(e => this.OnCommandReceived += e, e => this.OnCommandReceived -= e).Where(args => string.Equals(args[0], command, StringComparison.OrdinalIgnoreCase)).Select(args => args.Skip(1).ToArray());
    }
}
