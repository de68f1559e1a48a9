/*
 * Exception carrying no message or data, built only by its parameterless constructor.
 */
using System;

namespace GARLEZO.Basic.Shared.Models.Exceptions
{
    public class LoginIndexException : Exception
    {
        public LoginIndexException()
        {
        }
    }
}
