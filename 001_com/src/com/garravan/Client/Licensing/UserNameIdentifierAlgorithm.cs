/*
 * Produces the user-name identifier for the current environment under the algorithm id "UserName".
 */
using System;
using System.Collections.Generic;

namespace com.garravan.Client.Licensing
{
    public class UserNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        protected const string thisAlgorithmId = "UserName";

        public UserNameIdentifierAlgorithm()
            : base("UserName")
        {
        }

        public override List<SystemIdentifier> GetIdentifiers()
        {
            // Builds a new single-item list on each call, so the value is Environment.UserName at
            // the time of the call.
            return new List<SystemIdentifier> { new UserNameIdentifier("SystemUserName", Environment.UserName) };
        }
    }
}
