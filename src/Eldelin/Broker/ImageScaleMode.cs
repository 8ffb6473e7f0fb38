/*
 * Names four image scaling modes, from None to Stretch.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker {

public enum ImageScaleMode
{
    None,
    Fit,
    Fill,
    Stretch
}

}
