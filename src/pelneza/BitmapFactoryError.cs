/*
 * An exception with a settable integer code and a Msg string kept apart from the inherited
 * Message.
 */
using System;

namespace pelneza
{
    public class BitmapFactoryError : Exception
    {
        private String msg;

        public String Msg
        {
            get { return msg; }
            set { msg = value; }
        }

        private int code;

        public int Code
        {
            get { return code; }
            set { code = value; }
        }
    }
}
