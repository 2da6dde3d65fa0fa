using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
    /// <summary>An approval level: a named rank of approvers, ordered by Order.</summary>
    public interface IApprovalLevelSetup
    {
        int ApprovalLevelSetupKey { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        int Order { get; set; }
        Result Clear();
        Result Add();
        Result LoadByKey();
        Result Update();
        Result Delete();
    }

    public interface IApprovalLevelSetupCollection
    {
        Result SetOrderBy(string propertyName, OrderByDirection direction);
        Result Load();
        Result Clear();
        Result GetUserHighAccessApprovalSetupKey(ref int approvalLevelSetupKey);
        Result GetUserNextBelowApprovalLevelSetupKey(ref int approvalLevelSetupKey);
    }

    /// <summary>
    /// Stored in APPROVALLEVELSETUP, whose name and order are unique: a duplicate is refused with
    /// ResultCodes.DuplicateOnAdd (6007) or ResultCodes.DuplicateOnUpdate (6011).
    /// </summary>
    [Table("APPROVALLEVELSETUP")]
    public class ApprovalLevelSetup : BusinessComponent, IApprovalLevelSetup
    {
        [Column("APPROVALLEVELSETUPKEY", Key = true)]
        public int ApprovalLevelSetupKey { get; set; }

        [Column("NAME")]
        public string Name { get; set; }

        [Column("DESCRIPTION")]
        public string Description { get; set; }

        [Column("LEVELORDER")]
        public int Order { get; set; }
    }

    /// <summary>The approval levels; the current user's are those assigned in EMPLOYEEAPPROVALLEVEL.</summary>
    public class ApprovalLevelSetupCollection : BusinessCollection<ApprovalLevelSetup>, IApprovalLevelSetupCollection
    {
        const string UserLevels = "SELECT S.APPROVALLEVELSETUPKEY, S.LEVELORDER FROM APPROVALLEVELSETUP S JOIN EMPLOYEEAPPROVALLEVEL E ON E.APPROVALLEVELSETUPKEY = S.APPROVALLEVELSETUPKEY WHERE E.EMPLOYEEKEY = @p0";

        public Result Clear()
        {
            return LoadWhere("0 = 1");
        }

        /// <summary>The key of the current user's highest approval level; untouched when the user has none.</summary>
        public Result GetUserHighAccessApprovalSetupKey(ref int approvalLevelSetupKey)
        {
            object key = Database.Scalar("SELECT APPROVALLEVELSETUPKEY FROM (" + UserLevels + ") ORDER BY LEVELORDER DESC LIMIT 1", User.Employee.EmployeeKey);
            if (key != null) approvalLevelSetupKey = Converter.CastToInt(key);
            return Result.Success;
        }

        /// <summary>The key of the level just below the current user's highest one; untouched when there is none.</summary>
        public Result GetUserNextBelowApprovalLevelSetupKey(ref int approvalLevelSetupKey)
        {
            object key = Database.Scalar("SELECT APPROVALLEVELSETUPKEY FROM APPROVALLEVELSETUP WHERE LEVELORDER < (SELECT MAX(LEVELORDER) FROM (" + UserLevels + ")) ORDER BY LEVELORDER DESC LIMIT 1", User.Employee.EmployeeKey);
            if (key != null) approvalLevelSetupKey = Converter.CastToInt(key);
            return Result.Success;
        }
    }
}
