/*
 * A test begun by Start that reports an integer result through Completed.
 */
using System;
using System.Net.Http;

namespace GARLEZO.Basic.Services.Third
{
    public interface IIPServerTest
    {
        event EventHandler<int> Completed;
        void Start();
    }
}
