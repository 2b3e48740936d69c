/*
 * Holds a code and its validity limit, and both setters are private to the class.
 */
using System;

namespace BrataTo.Auth
{
    public class GenerateExchangeCodeResponse
    {
        public string Code { get; private set; }
        public DateTime ValidUntil { get; private set; }
    }
}
