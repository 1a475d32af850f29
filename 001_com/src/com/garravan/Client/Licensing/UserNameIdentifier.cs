/*
 * Builds system identifiers of type "UserName"; the parameterless and value-only constructors give
 * each new instance a generated name from a static counter that every instance shares.
 */
using System;

namespace com.garravan.Client.Licensing
{
    public class UserNameIdentifier : SystemIdentifier
    {
        /// <summary>
        /// Starts at 1 and goes up once per generated name, so the first two such instances are
        /// named "UserName_1" and "UserName_2"; the other constructors leave it unchanged.
        /// </summary>
        protected static int m_userNameIdentifierId = 1;

        public UserNameIdentifier()
        {
            m_name = "UserName_" + m_userNameIdentifierId.ToString();
            m_userNameIdentifierId++;
        }

        public UserNameIdentifier(string value)
        {
            m_name = "UserName_" + m_userNameIdentifierId.ToString();
            m_userNameIdentifierId++;

            m_value = value;
        }

        public UserNameIdentifier(string name, string value)
            : base(name, value)
        {
        }

        public UserNameIdentifier(string name, string value, string hash)
            : base(name, value, hash, "UserName")
        {
        }

        public override string Type
        {
            get { return "UserName"; }
        }
    }
}
