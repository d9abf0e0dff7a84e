namespace Dalronia.Drawing
{
    /// <summary>
    /// Turns values of one kind into another, per coordinate they stand for.
    /// </summary>
    internal interface IUnitConverter<TIn, TOut>
    {
        TOut GetX(TIn value);
        TOut GetY(TIn value);
        TOut GetWidth(TIn value);
        TOut GetHeight(TIn value);
        TOut GetRadius(TIn value);
        TOut GetCustomLength(TIn value);
        bool ResolveFlag(bool flag);
    }
}
