using System;

namespace IXBERO
{
    /// <summary>
    /// A component showing its content in pages, counted from 0; the event passes the current
    /// page and the last page.
    /// </summary>
    public interface IPagedContainer
    {
        event Action<int, int> pageChangedEvent;

        int CurrentPage { get; }
        int MaxPage { get; }
    }
}
