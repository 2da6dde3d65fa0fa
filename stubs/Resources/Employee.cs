// Working replacement of the platform framework (stubs/, see README): the employee component.
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Resources
{
    public interface IEmployee
    {
        int EmployeeKey { get; set; }
        string EmployeeID { get; set; }
        string Name { get; set; }
        Result Clear();
        Result LoadByKey();
        Result LoadByID();
    }

    [Table("EMPLOYEE")]
    public class Employee : BusinessComponent, IEmployee
    {
        [Column("EMPLOYEEKEY", Key = true)]
        public int EmployeeKey { get; set; }

        [Column("EMPLOYEEID")]
        public string EmployeeID { get; set; }

        [Column("NAME")]
        public string Name { get; set; }

        /// <summary>Loads the employee by its (case-insensitive) employee ID.</summary>
        public Result LoadByID()
        {
            return LoadWhere("UPPER(EMPLOYEEID) = UPPER(@p0)", EmployeeID);
        }
    }
}
