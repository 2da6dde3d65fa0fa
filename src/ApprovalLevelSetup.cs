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

    public class ApprovalLevelSetupCollection : BusinessCollection<ApprovalLevelSetup>, IApprovalLevelSetupCollection
    {
    }
}
