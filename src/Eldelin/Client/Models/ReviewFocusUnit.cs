/*
 * An empty subclass of IntFocusUnit that adds no members of its own.
 */
using Base;
using Zalsabex.Client.Models;

namespace Eldelin.Client.Models
{
    public class ReviewFocusUnit : IntFocusUnit
    {
    }
}
