/*
 * Keeps callbacks taking no argument or one argument, and calls them in the order they were added
 * each time an event is dispatched.
 */
using System;
using System.Collections.Generic;

public class EventDispatcher {
    
    List<Action> listeners_ = new List<Action>();

    public void
    AddListener(Action callback) {
        // Duplicates are kept and each copy is called; RemoveListener removes only the first
        // match.
        listeners_.Add(callback);
    }

    public void
    RemoveListener(Action callback) {
        listeners_.Remove(callback);
    }

    public void
    DispatchEvent() {
        // Iterating a copy lets callbacks add or remove listeners during dispatch; such changes
        // apply from the next dispatch.
        var copy = new List<Action>(listeners_);

        foreach (Action callback in copy) {
            callback();
        }
    }
}

public class EventDispatcher<Arg1T> {

    List<Action<Arg1T>> listeners_ = new List<Action<Arg1T>>();

    public void
    AddListener(Action<Arg1T> callback) {
        listeners_.Add(callback);
    }

    public void
    RemoveListener(Action<Arg1T> callback) {
        listeners_.Remove(callback);
    }
    
    public void
    DispatchEvent(Arg1T arg) {
        var copy = new List<Action<Arg1T>>(listeners_);

        foreach (Action<Arg1T> callback in copy) {
            callback(arg);
        }
    }
}
