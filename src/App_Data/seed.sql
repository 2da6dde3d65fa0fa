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

INSERT INTO ACCOUNT (ACCOUNTKEY, ACCOUNTNUMBER, NAME) VALUES
    (1, '1000-01', 'Harbor Street Bakery'),
    (2, '1000-02', 'Jensen, Maria'),
    (3, '1000-03', 'Okafor, Daniel');

INSERT INTO APPROVALLEVELSETUP (APPROVALLEVELSETUPKEY, NAME, DESCRIPTION, LEVELORDER) VALUES
    (1, 'Clerk', 'Customer service clerk', 1),
    (2, 'Supervisor', 'Billing supervisor', 2),
    (3, 'Manager', 'Billing manager', 3);
