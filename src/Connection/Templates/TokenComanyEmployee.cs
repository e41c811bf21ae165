/*
 * Extracts the token, company and employee segments from a UriTemplateMatch and keeps the employee
 * both as the raw string and as an integer.
 */
namespace Lannetra.Service.Intranet.Connection.Templates
{
    using System;
    using System.Globalization;

    public struct TokenComanyEmployee
    {
        public TokenComanyEmployee(System.UriTemplateMatch match)
        {
            _Token = match.BoundVariables["token"];
            _Company = match.BoundVariables["company"];
            // Parsed with invariant culture. A missing segment throws ArgumentNullException and a
            // non-numeric one throws FormatException, so construction also validates this segment.
            _UsersEmployeeId = int.Parse(match.BoundVariables["employee"], CultureInfo.InvariantCulture);
            // The string form is kept unparsed, so "007" stays "007" while usersEmployeeId is 7.
            // CheckRights callers pass the string form.
            _UsersEmployee = match.BoundVariables["employee"];
        }

        private string _Token;
        private string _Company;
        private int _UsersEmployeeId;
        private string _UsersEmployee;

        public string token {
            get { return _Token; }
            set { _Token = value; }
        }

        public string company {
            get { return _Company; }
            set { _Company = value; }
        }

        public int usersEmployeeId {
            get { return _UsersEmployeeId; }
            set { _UsersEmployeeId = value; }
        }

        public string usersEmployee {
            get { return _UsersEmployee; }
            set { _UsersEmployee = value; }
        }
    }
}
