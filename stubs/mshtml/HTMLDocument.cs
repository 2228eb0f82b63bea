/*
 * Stand-in for the system's mshtml interop assembly (the browser's document types), used where the
 * OS is not Windows. It holds only what Page1 calls: a document's all.tags("A") yields its anchors,
 * and an anchor's target can be read and written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace mshtml
{
    public class HTMLAnchorElement
    {
        public string target { get; set; }
    }

    public class HTMLElementCollection : List<object>
    {
        /// <summary>
        /// The elements of one tag name; anchors are the only tag this stand-in knows.
        /// </summary>
        public IEnumerable tags(object tagName)
        {
            return this.Where(e => e is HTMLAnchorElement && string.Equals(tagName as string, "A", StringComparison.OrdinalIgnoreCase));
        }
    }

    public class HTMLDocument
    {
        public HTMLElementCollection all = new HTMLElementCollection();
    }
}
