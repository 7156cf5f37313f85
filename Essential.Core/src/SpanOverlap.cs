/*
 * Lists six relative positions of two ranges, from disjoint through nested to partial overlap.
 */
namespace Essential.Core
{
    public enum SpanOverlap
    {
        Before,
        After,
        Equals,
        Contained,
        Contains,
        Overlap,
    }
}
