/*
 * Thrown from a call's handlers, it makes ApiBasic stop retrying and raise GiveUpCaller.
 */
using System;

namespace GARLEZO.Basic.Models.Exceptions
{
    public class StopCallException : Exception
    {
        public StopCallException()
        {
        }
    }
}
