/*
 * Keeps a list of arrays together with the time it was built, and can reorder the list by display
 * name.
 */
namespace ZenviTro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class JalbeLixArrayCollection : List<JalbeLixArray>
    {
        public JalbeLixArrayCollection(DateTime now)
        {
            this.LastUpdated = now;
        }
        public DateTime LastUpdated { get; private set; }

        public void Sort()
        {
            // ToList takes a copy first; OrderBy is deferred, so clearing before the copy would
            // leave nothing to re-add.
            var items = this.OrderBy(o => o.DisplayName).ToList();
            this.Clear();
            this.AddRange(items);
        }
    }
}
