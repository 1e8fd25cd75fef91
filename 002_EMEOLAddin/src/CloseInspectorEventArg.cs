/*
 * Event data holding a single item ID string, set once in the constructor and exposed read-only.
 */
using System;

namespace EMEOLAddin
{
    class CloseInspectorEventArg:EventArgs
    {
        private readonly string id;

        public CloseInspectorEventArg(string itemID)
        {
            this.id = itemID;
        }

        public string ID
        {
            get { return this.id; }
        }
    }
}
