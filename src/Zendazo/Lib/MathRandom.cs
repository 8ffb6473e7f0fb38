/*
 * Wraps a supplied Random to give a double in [0,1) or an integer from zero up to a bound.
 */
using System;


namespace Zendazo.Lib
{
  public class MathRandom {
    private Random _r;

    public MathRandom( Random r ) {
      _r = r;
    }

    public double constmethod_next_double()
    {
      return _r.NextDouble();
    }

    public int constmethod_next_range(int i)
    {
      return _r.Next(0, i);
    }

	}
}
