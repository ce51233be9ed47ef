/*
 * Checks employee codes and week-off days against a newly created company database. It also checks
 * the pure helpers that write amounts in Indian words and group digits. The database tests call
 * Company.Create() first and then rely on configuration row 1 and location 1.
 */
using System;
using lorvonex.Classes;
using lorvonex.Models;
using Xunit;

namespace lorvonex.Tests
{
    public class RulesTests
    {
        [Fact]
        public void EmployeeCodeUsesGivenOrConfiguredPrefixSuffixAndLength()
        {
            Company.Create();
            // Passing prefix EMP, suffix -B and length 4 pads 42 to 0042, giving EMP0042-B. With
            // only the number, the newly created configuration yields just 42.
            Assert.Equal("EMP0042-B", DbFunctions.GetEmployeeCode(42, "EMP", "-B", 4));
            Assert.Equal("42", DbFunctions.GetEmployeeCode(42));
            using (var app = new AppDbContext())
            {
                // Saving prefix LX and length 5 to the stored configuration must affect later
                // calls made without arguments, so 7 becomes LX00007.
                var config = app.AppConfigs.Find(1);
                config.EmployeeCodePrefix = "LX";
                config.EmployeeCodeLength = 5;
                app.SaveChanges();
            }
            Assert.Equal("LX00007", DbFunctions.GetEmployeeCode(7));
        }

        [Fact]
        public void DefaultLocationHasSundayOff()
        {
            Company.Create();
            // For location 1, the first date (a Sunday) is a week off and the next day is not.
            // Location 99 reports no week off, even on the Sunday.
            Assert.True(DbFunctions.IsWeekOff(1, new DateTime(2024, 4, 7)));
            Assert.False(DbFunctions.IsWeekOff(1, new DateTime(2024, 4, 8)));
            Assert.False(DbFunctions.IsWeekOff(99, new DateTime(2024, 4, 7)));
        }

        [Fact]
        public void AmountsAreWrittenInIndianWordsAndGroups()
        {
            // 123456.50 splits into one lac, twenty three thousand and four hundred fifty six. The
            // fifty paise get their own And Paise clause.
            Assert.Equal("Rupees One Lac Twenty Three Thousand Four Hundred Fifty Six And Paise Fifty Only", Functions.AmountInWords(123456.50m, "Rupees "));
            Assert.Equal("Rupees  Zero Only", Functions.AmountInWords(0m, "Rupees "));
            Assert.Equal("Rupees Twelve Crore Thirty Four Lac Fifty Six Thousand Seven Hundred Eighty Nine Only", Functions.AmountInWords(123456789m, "Rupees "));
            // The expected strings keep the doubled spaces produced for zero and for an amount
            // made only of whole crores.
            Assert.Equal("Rupees One Hundred Twenty Five Crore  Only", Functions.AmountInWords(1250000000m, "Rupees "));
            // 1234567.891 is grouped as 12,34,567 and rounded to two places. Negatives appear in
            // brackets, and dashIfZero turns zero into a dash.
            Assert.Equal("12,34,567.89", Functions.FormatNumber(1234567.891m));
            Assert.Equal("(1,234.50)", Functions.FormatNumber(-1234.5m));
            Assert.Equal("-", Functions.FormatNumber(0m, dashIfZero: true));
        }
    }
}
