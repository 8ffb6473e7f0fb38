/*
 * Converts between a signed threshold rating and explicit require/exclude lists: Populate expands
 * the threshold upward to 10, and LoadFrom reduces each list back to its smallest entry.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class RatingFocusUnit : IntFocusUnit
    {
        public void LoadFrom(IList<int> require, IList<int> exclude)
        {
            if (exclude.Count > 0)
            {
                PlusMinus = "-";
                Value = 99;
                foreach (int i in exclude)
                {
                    if (i < Value)
                        Value = i;
                }
            }

            // Require runs after exclude, so when both lists have entries it wins. Example:
            // exclude {7,9} gives -7, then require {5,8} gives +5.
            if (require.Count > 0)
            {
                PlusMinus = "+";
                Value = 99;
                foreach (int i in require)
                {
                    if (i < Value)
                        Value = i;
                }
            }

            OnChanged();
        }


        public void Populate(IList<int> require, IList<int> exclude)
        {
            require.Clear();
            exclude.Clear();
            if (Value == 0)
                return;
            if (PlusMinus == "+")
            {
                // Example: Value 7 with "+" fills require with 7, 8, 9, 10.
                for (int i = Value; i <= 10; i++)
                    require.Add(i);
            }
            else
            {
                for (int i = Value; i <= 10; i++)
                    exclude.Add(i);
            }
        }

    }

}
