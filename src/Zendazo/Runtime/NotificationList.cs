/*
 * Keeps a growable array of Equation subscribers inside a struct: Subscribe and Unsubscribe change
 * it in place and return a copy of the result, and Dirty calls Dirty on each current subscriber.
 */
using System;
using System.Collections.Generic;

namespace Zendazo.Runtime
{
    public struct NotificationList
    {
        public Equation[] Equations;

        public int Count;

        public NotificationList Subscribe(Equation eq)
        {
            if (Equations is null)
            {
                Equations = new Equation[4];
            }
            if (Count == Equations.Length)
            {
                var old = Equations;
                // Capacity doubles when full; starting from 4, adding a fifth subscriber grows the
                // array to 8.
                Equations = new Equation[Equations.Length * 2];
                old.CopyTo(Equations, 0);
            }
            Equations[Count++] = eq;
            return this;
        }

        public NotificationList Unsubscribe(Equation eq)
        {
            if (Equations is null) throw new BrooRuntimeException("unmatched unsubscribe");
            for (int i = 0; i < Count; i++)
            {
                // The match is by reference identity, and only the first match is removed.
                if (ReferenceEquals(eq, Equations[i]))
                {
                    if (Count == 1)
                    {
                        // The last removal drops the array, so the next Subscribe allocates a new
                        // one.
                        Equations = null;
                        Count = 0;
                    }
                    else
                    {
                        // Moves the last entry into the gap, so order is not kept; with Count 3,
                        // removing index 0 moves index 2 there.
                        Equations[i] = Equations[--Count];
                    }
                    return this;
                }
            }
            throw new BrooRuntimeException("unmatched unsubscribe");
        }

        public void Dirty()
        {
            if (Equations is not null)
            {
                for (int i = 0; i < Count; i++)
                {
                    Equations[i].Dirty();
                }
            }
        }
    }
}
