/*
 * Declares a contract exposing getter-only properties: a list of link strings and a title.
 */
using System.Collections.Generic;




namespace ValriNo.SupportedSite
{
    public interface IFollower
    {
        List<string> Links { get; }

        string Title { get;  }

    }
}
