-- Seed data: just what the jobs need to run.

INSERT INTO EMPLOYEE (EMPLOYEEKEY, EMPLOYEEID, NAME) VALUES
    (1, 'E100', 'Alice Adams'),
    (2, 'E200', 'Bob Brown'),
    (3, 'E300', 'Carol Chen'),
    (4, 'E400', 'Dan Diaz');

INSERT INTO EMPLOYEEPRIVILEGE (EMPLOYEEKEY, PRIVILEGE) VALUES
    (1, 'ACCOUNT_ADJUST'),
    (2, 'ACCOUNT_ADJUST'),
    (3, 'ACCOUNT_ADJUST');

-- Numbered access rights: 34400 opens adjustment viewers, 36321 account viewers.
INSERT INTO EMPLOYEEPRIVILEGE (EMPLOYEEKEY, PRIVILEGE) VALUES
    (1, '34400'), (1, '36321'),
    (2, '34400'), (2, '36321'),
    (3, '34400'), (3, '36321');

INSERT INTO ACCOUNT (ACCOUNTKEY, ACCOUNTNUMBER, NAME, BILLINGCYCLE) VALUES
    (1, '1000-01', 'Harbor Street Bakery', 'C1'),
    (2, '1000-02', 'Jensen, Maria', 'C2'),
    (3, '1000-03', 'Okafor, Daniel', 'C1');

INSERT INTO APPROVALLEVELSETUP (APPROVALLEVELSETUPKEY, NAME, DESCRIPTION, LEVELORDER) VALUES
    (1, 'Clerk', 'Customer service clerk', 1),
    (2, 'Supervisor', 'Billing supervisor', 2),
    (3, 'Manager', 'Billing manager', 3),
    (4, 'Director', 'Finance director', 4);

-- Alice is a clerk, Bob a supervisor, Carol a manager, Dan a director.
INSERT INTO EMPLOYEEAPPROVALLEVEL (EMPLOYEEKEY, APPROVALLEVELSETUPKEY) VALUES
    (1, 1), (2, 2), (3, 3), (4, 4);

INSERT INTO BILLINGSETTING (NAME, VALUE) VALUES ('AdvancedApproval', 'N');

INSERT INTO BILLTYPE (BILLTYPEKEY, BILLTYPE, DESCRIPTION, STATUS, BILLINGFAMILY) VALUES
    (1, 'NONE', 'No bill type', 'INACTIVE', ''),
    (2, 'RES', 'Residential', 'ACTIVE', 'UTILITY'),
    (3, 'COM', 'Commercial', 'ACTIVE', 'UTILITY'),
    (4, 'MISC', 'Miscellaneous', 'ACTIVE', 'UTILITY'),
    (5, 'OLD', 'Retired residential', 'INACTIVE', 'UTILITY');

INSERT INTO LINEITEMSETUP (LINEITEMSETUPKEY, LINEITEM, DESCRIPTION, DESIGNATION, TYPEINDICATOR, EFFECTIVEDATE, EXPIREDATE, ADJUSTMENTTYPEKEY) VALUES
    (1, 'NONE', 'No line item', 'None', 0, NULL, NULL, NULL),
    (10, 'CRCOURT', 'Courtesy credit', 'CR', 3, '2020-01-01', NULL, NULL),
    (11, 'DRCORR', 'Billing correction debit', 'DR', 3, '2020-01-01', NULL, NULL),
    (12, 'CRLATE', 'Late fee reversal', 'CR', 3, NULL, NULL, NULL),
    (13, 'CRCOM', 'Commercial credit', 'CR', 3, '2020-01-01', NULL, NULL),
    (14, 'WATER', 'Water usage', 'None', 1, '2020-01-01', NULL, 10),
    (15, 'DRCORR', 'Commercial correction debit', 'DR', 3, '2020-01-01', NULL, NULL),
    (16, 'CRSVC', 'Service credit (no designation)', 'None', 3, '2020-01-01', NULL, NULL),
    (17, 'SEWER', 'Sewer service', 'None', 1, '2020-01-01', NULL, 16);

-- The adjustment types of each bill type.
INSERT INTO BILLTYPELINEITEMSETUP (BILLTYPEKEY, LINEITEMSETUPKEY) VALUES
    (2, 10), (2, 11), (2, 12), (2, 16),
    (3, 10), (3, 11), (3, 13), (3, 15), (3, 16);

-- Clerk up to 100, Supervisor up to 500, Manager up to 5000; the late fee reversal has no links.
INSERT INTO APPROVALLINK (LINEITEMSETUPKEY, APPROVALLEVELSETUPKEY, AMOUNT) VALUES
    (10, 1, 100), (10, 2, 500), (10, 3, 5000),
    (11, 1, 100), (11, 2, 500), (11, 3, 5000),
    (13, 1, 200), (13, 2, 1000), (13, 3, 10000),
    (15, 1, 200), (15, 2, 1000), (15, 3, 10000),
    (16, 1, 100), (16, 2, 500), (16, 3, 5000);

INSERT INTO ADJUSTMENTREASON (CODE, DESCRIPTION) VALUES
    ('CS', 'Customer service'),
    ('ME', 'Meter reading error'),
    ('BE', 'Billing error');

INSERT INTO APPROVALPRIORITY (CODE, DESCRIPTION) VALUES
    ('HIGH', 'High'),
    ('NORMAL', 'Normal'),
    ('LOW', 'Low');

-- Jensen (account 2) has residential bills, one of them interim, and an older commercial one.
INSERT INTO BILL (BILLKEY, BILLNUMBER, ACCOUNTKEY, BILLTYPEKEY, BILLDATE, AMOUNT, ISINTERIM) VALUES
    (10, '50001', 1, 3, '2026-10-01', 412.50, 0),
    (11, '50002', 1, 3, '2026-11-01', 398.75, 0),
    (12, '50003', 2, 2, '2026-10-01', 86.20, 0),
    (13, '50004', 2, 2, '2026-11-01', 96.40, 0),
    (14, '50005', 2, 2, '2026-11-15', 12.00, 1),
    (15, '50006', 3, 2, '2026-11-01', 64.10, 0),
    (16, '50007', 2, 3, '2026-09-01', 130.00, 0);

INSERT INTO LINEITEM (LINEITEMKEY, BILLKEY, LINEITEMSETUPKEY, AMOUNT, PENALTYAMOUNT) VALUES
    (100, 10, 14, 412.50, 0),
    (101, 11, 14, 398.75, 0),
    (102, 12, 14, 60.20, 0),
    (106, 12, 17, 26.00, 0),
    (103, 13, 14, 65.40, 5.00),
    (107, 13, 17, 26.00, 0),
    (104, 14, 14, 12.00, 0),
    (105, 15, 14, 64.10, 0),
    (108, 16, 14, 120.00, 10.00);

-- Deposit adjustments waiting for approval (no screen here creates them).
INSERT INTO DEPOSITADJUSTMENT (ADJUSTMENTKEY, ACCOUNTKEY, LINEITEMSETUPKEY, AMOUNT, APPROVALAMOUNT, ADJUSTMENTDATETIME, ADJUSTEDBY, STATUSBY, STATUS, REASONCODE, PRIORITYCODE, COMMENTS) VALUES
    (101, 3, 10, -300, 300, '2026-12-01 09:15:00', 'E100', 'E100', 'P', 'BE', 'NORMAL', 'Deposit applied twice'),
    (102, 2, 11, 150, 150, '2026-12-02 14:40:00', 'E200', 'E200', 'P', 'CS', 'HIGH', 'Deposit short-paid');

INSERT INTO DEPOSITADJUSTMENTAPPROVAL (ADJUSTMENTAPPROVALKEY, ADJUSTMENTKEY, STATUS, SUBMITTEDBY, SUBMISSIONDATETIME, SUBMISSIONCOMMENTS) VALUES
    (101, 101, 'S', 'E100', '2026-12-01 09:16:00', 'Refund the duplicate deposit'),
    (102, 102, 'S', 'E200', '2026-12-02 14:41:00', 'Collect the rest of the deposit');
