/*
 * Holds an ActionType that only code in this assembly can set, on an instance only it can create.
 */
using System;

namespace ceTe.BelleTor.Viewer
{
    public class Action
    {
        private ActionType actionType;

        public ActionType ActionType
        {
            get { return actionType; }
            internal set { actionType = value; }
        }

        internal Action() { }
    }
}
