// Working replacement of the platform framework (stubs/, see README). Sign-in stand-in: the user is an
// employee of the database, chosen by a setting or on the start page, with no password; privileges and
// preferences come from seeded tables. The licence check always answers no.
using System;
using System.Data;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.Core.AccessControl
{
    /// <summary>A user whose access can be checked.</summary>
    public interface IAccessUser
    {
        bool HasAccess(string privilege);
    }

    /// <summary>The signed-in user of a session.</summary>
    public class WelririxUser : IAccessUser
    {
        readonly Database m_database;

        public WelririxUser(Database database, IEmployee employee)
        {
            m_database = database;
            Employee = employee;
            Preferences = new Preferences(database, employee.EmployeeKey);
        }

        /// <summary>The user acting as the employee with that ID; null when there is no such employee.</summary>
        public static WelririxUser SignInAs(Database database, string employeeID)
        {
            Employee employee = new Employee { Database = database, EmployeeID = employeeID ?? "" };
            Result result = employee.LoadByID();
            return result.IsSuccess && !result.IsNoDataFound ? new WelririxUser(database, employee) : null;
        }

        public IEmployee Employee { get; private set; }

        public Preferences Preferences { get; private set; }

        /// <summary>Whether the employee holds the privilege (table EMPLOYEEPRIVILEGE).</summary>
        public bool HasAccess(string privilege)
        {
            return m_database.Scalar("SELECT COUNT(*) FROM EMPLOYEEPRIVILEGE WHERE EMPLOYEEKEY = @p0 AND UPPER(PRIVILEGE) = UPPER(@p1)",
                Employee.EmployeeKey, privilege) is long count && count > 0;
        }

        /// <summary>Whether the employee holds the numbered access right (stored as its number).</summary>
        public bool HasAccess(int accessID)
        {
            return HasAccess(accessID.ToString());
        }

        /// <summary>Licence server stand-in: no server licence is ever purchased here.</summary>
        public bool HasPurchasedServerLicense(string licenseName)
        {
            return false;
        }
    }

    /// <summary>An employee's saved preferences, name to value (table EMPLOYEEPREFERENCE).</summary>
    public class Preferences
    {
        readonly Database m_database;
        readonly int m_employeeKey;

        public Preferences(Database database, int employeeKey)
        {
            m_database = database;
            m_employeeKey = employeeKey;
        }

        /// <summary>The value saved under the name (the names given, joined by dots), or null when there is none.</summary>
        public object Get(params string[] names)
        {
            return m_database.Scalar("SELECT VALUE FROM EMPLOYEEPREFERENCE WHERE EMPLOYEEKEY = @p0 AND NAME = @p1", m_employeeKey, string.Join(".", names));
        }

        /// <summary>Saves the value (as text) under the name, replacing what was saved there.</summary>
        public void Set(string name, object value)
        {
            m_database.Execute("INSERT OR REPLACE INTO EMPLOYEEPREFERENCE (EMPLOYEEKEY, NAME, VALUE) VALUES (@p0, @p1, @p2)", m_employeeKey, name, Convert.ToString(value));
        }
    }
}
