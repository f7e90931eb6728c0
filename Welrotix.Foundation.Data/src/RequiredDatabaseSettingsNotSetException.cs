/*
 * Exception with no message or inner exception, created through the parameterless base constructor
 * only.
 */
using System;

namespace Welrotix.Foundation.Data
{
    public class RequiredDatabaseSettingsNotSetException : Exception
    {
        public RequiredDatabaseSettingsNotSetException() : base() { }
    }
}
