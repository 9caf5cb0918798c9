// Stand-in for the Penner easing snippet (Quint): quintic ease-out. Float arguments widen to double.
public static class Quint
{
    // t: time so far, b: start value, c: change, d: duration.
    public static double EaseOut(double t, double b, double c, double d)
    {
        if (d <= 0.0)
        {
            return b + c;
        }
        double u = t / d - 1.0;
        return c * (u * u * u * u * u + 1.0) + b;
    }
}
