/*
 * Event data for a control callback: an integer ActionType and an untyped payload in parmas, both
 * set by the constructor.
 */
using pelneza.Models;
using pelneza.UserController;
using System;

namespace pelneza.UserController
{
    public class SmartMarkControlCallBackEventArgs : EventArgs
    {
        public object parmas { get; set; }

        public int ActionType { get; set; }

        public SmartMarkControlCallBackEventArgs(int type, object parma)
        {
            ActionType = type;
            parmas = parma;
        }
    }
}
