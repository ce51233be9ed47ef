/*
 * Data classes for employee income-tax declarations and computed tax lines, plus the
 * IncomeTaxCodes helper that maps each code to a descriptive label. NameFromString takes a code as
 * text, finds the enum member whose name matches exactly, and passes it to GetName, which returns
 * that member's label. Amounts in these classes are ints, so they hold whole values only, unlike
 * the decimal amounts in the payroll classes.
 */
using System;
using System.Linq;

namespace lorvonex.Models
{
    public class IncomeTaxDeclaration
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string HeadCode { get; set; }
        
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string Code { get; set; }

        /// <summary>
        /// Amount is an int, so declared sums are whole numbers; FyYearEnd ties the row to a
        /// financial year by that year's end date.
        /// </summary>
        public int Amount { get; set; } 

        public DateTime FyYearEnd { get; set; }
    }

    public class IncomeTaxComputation
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public int PeriodId { get; set; }

        /// <summary>
        /// Each computation row has its own SerialNo and three separate int amount columns; this
        /// class derives none of them from another.
        /// </summary>
        public int SerialNo { get; set; }

        public string Description { get; set; }
        
        public int SubSubAmount { get; set; }

        public int SubAmount { get; set; }

        public int Amount { get; set; }
    }

    public class IncomeTaxCodes
    {
        /// <summary>
        /// Member names start with an underscore because C# identifiers cannot begin with a digit;
        /// NameFromString matches these exact names, underscore included, so renaming a member
        /// changes the text it accepts.
        /// </summary>
        public enum Code
        {
            _80CX, _80C_PPF, _80C_HLP, _80C_IP, _80C_TD,
            _80C_NSC, _80C_MF, _80C_CE, _80C_O,
            _80CCC, _80CCD, _80CCG, _80CCD1A, _80CCD2,
            _80D, _80D_S, _80D_P, _80D_PS,
            _80DD, _80DD_S,
            _80DDB, _80DDB_S1, _80DDB_S2,
            _80E,
            _80G_50, _80G_100,
            _80GGA_C, _80GGA_NC,
            _80GGC,
            _80TTA,
            _80U, _80U_S,
            _80EE,
            _80C_EPF,
            ALT_SCHEME,RENTPAID,
            INC_PREV_EMP, TDS_PREV_EMP,
            INCHP, INCOTH,
            RELIEF,
        }

        /// <summary>
        /// Walks an if-else chain and returns the label of the matching member. Every member
        /// declared in Code has a branch, so the empty string comes back only for values outside
        /// the enum, such as (Code)999. Example: Code._80G_50 returns "80G - Specified Donations -
        /// 50%".
        /// </summary>
        public static string GetName(Code code)
        {
            if (code == Code._80CX) return "Deductions u/s 80C, 80CCC & 80CCD";
            else if (code == Code._80C_EPF) return "80C - Employee Provident Fund";
            else if (code == Code._80C_PPF) return "80C - Public Provident Fund";
            else if (code == Code._80C_HLP) return "80C - Housing Loan Principal Replayment";
            else if (code == Code._80C_IP) return "80C - Insurance Premium";
            else if (code == Code._80C_TD) return "80C - Term Deposits";
            else if (code == Code._80C_NSC) return "80C - National Savings Certificate";
            else if (code == Code._80C_MF) return "80C - Mutual Funds";
            else if (code == Code._80C_CE) return "80C - Children Education Expenses";
            else if (code == Code._80C_O) return "80C - Other";
            else if (code == Code._80CCC) return "80CCC - Contribution to Certain Pension Funds";
            else if (code == Code._80CCG) return "80CCG - Rajiv Gandhi Equity Savings Scheme";
            else if (code == Code._80CCD) return "80CCD 1 - Contribution to National Pension Scheme";
            else if (code == Code._80CCD1A) return "80CCD(1)(A) - Contribution to National Pension Scheme";
            else if (code == Code._80CCD2) return "80CCD(2) - Employer's contribution to National Pension Scheme";
            else if (code == Code._80D) return "80D - Medical Insurance Premium for self, spouse & children (Non-Senior Citizen)";
            else if (code == Code._80D_S) return "80D - Medical Insurance Premium for self, spouse & children (Senior Citizen)";
            else if (code == Code._80D_P) return "80D - Medical Insurance Premium for parents - (Non Senior Citizen)";
            else if (code == Code._80D_PS) return "80D - Medical Insurance Premium for parents (Senior Citizen)";
            else if (code == Code._80DD) return "80DD - Expenditure on Handicapped Dependent";
            else if (code == Code._80DD_S) return "80DD - Expenditure on Handicapped Dependent - Severe Disability";
            else if (code == Code._80DDB) return "80DDB - Medical treatment of specified disease";
            else if (code == Code._80DDB_S1) return "80DDB - Medical treatment of specified disease (Senior Citizens)";
            else if (code == Code._80DDB_S2) return "80DDB - Medical treatment of specified disease (Senior Citizens > 80 Yrs.)";
            else if (code == Code._80E) return "80E - Repayment of Interest against Educational Loan";
            else if (code == Code._80G_50) return "80G - Specified Donations - 50%";
            else if (code == Code._80G_100) return "80G - Specified Donations - 100%";
            else if (code == Code._80GGA_C) return "80GGA - Cash donations for Scientific Research";
            else if (code == Code._80GGA_NC) return "80GGA - Non Cash donations for Scientific Research";
            else if (code == Code._80GGC) return "880GGC - Non Cash contribution given to political parties";
            else if (code == Code._80TTA) return "80TTA - Income from Interest on Savings Account";
            else if (code == Code._80U) return "80U - Person suffering from Physical Disability";
            else if (code == Code._80U_S) return "80U - Person suffering from Severe Physical Disability";
            else if (code == Code._80EE) return "80EE - Interest on loan taken for residential house property";
            else if (code == Code.ALT_SCHEME) return "New Tax Scheme";
            else if (code == Code.RENTPAID) return "Rent Paid";
            else if (code == Code.INC_PREV_EMP) return "Income from Previous Employer";
            else if (code == Code.TDS_PREV_EMP) return "TDS from Previous Employer";
            else if (code == Code.INCHP) return "Income from House Property";
            else if (code == Code.INCOTH) return "Income from Other Sources";
            else if (code == Code.RELIEF) return "Relief u/s 89";
            else return "";
        }

        /// <summary>
        /// Returns the label of the member whose name equals the input under ordinal,
        /// case-sensitive string ==, or an empty string if none does. Example: "_80C_PPF" gives
        /// "80C - Public Provident Fund", while "80C_PPF" or "_80c_ppf" gives "". A null input
        /// matches nothing and also gives "".
        /// </summary>
        public static string NameFromString(string name)
        {
            // Enum.GetValues yields each member once, in value order; the loop returns at the
            // first name that matches.
            foreach (Code c in Enum.GetValues(typeof(Code)))
            {
                if (c.ToString() == name) return GetName(c);
            }

            return "";
        }


    }
}
