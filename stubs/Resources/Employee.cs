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
        Result CopyFrom(IEmployee other);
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

        /// <summary>
        /// Loads the employee by its employee ID (any case); text that begins several employee IDs gives
        /// ResultCodes.MultipleFound, any other text no data.
        /// </summary>
        public Result LoadByID()
        {
            Result exact = LoadWhere("UPPER(EMPLOYEEID) = UPPER(@p0)", EmployeeID);
            if (!exact.IsNoDataFound || string.IsNullOrEmpty(EmployeeID)) return exact;
            if (Convert.ToInt32(Database.Scalar("SELECT COUNT(*) FROM EMPLOYEE WHERE EMPLOYEEID LIKE @p0", EmployeeID + "%")) > 1)
            {
                return new Result(this, ResultCodes.MultipleFound, ResultSeverity.Warning, "More than one employee ID starts with " + EmployeeID);
            }
            return exact;
        }

        public Result CopyFrom(IEmployee other)
        {
            return CopyMapped(other);
        }
    }
}
