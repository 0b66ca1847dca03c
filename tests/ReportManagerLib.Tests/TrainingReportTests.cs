/*
 * Checks the SQL text that TrainingReport builds, as recorded in DataSource.LastSql. Each test
 * calls Login first, which sets up the session and resets the in-memory database and LastSql.
 */
using System;
using COSystemLib;
using ReportManagerLib.Training;
using Xunit;
using static ReportManagerLib.Tests.Web;

namespace ReportManagerLib.Tests
{
    public class TrainingReportTests
    {
        [Fact]
        public void RatingStatementsCarryDatesAsYyyyMMdd()
        {
            Login();
            new TrainingReport().DepartmentRating("7", "2025-03-05", "2025-04-01");
            Assert.Contains("Set @UserID=7 ", DataSource.LastSql);
            // Dates given as yyyy-MM-dd appear as yyyyMMdd inside doubled single quotes, because
            // they sit within a quoted SQL string.
            Assert.Contains(" And DATEDIFF(day,''20250305'',A.AssessDate)>=0 \n And DATEDIFF(day,''20250401'',A.AssessDate)<=0 \n", DataSource.LastSql);
            new TrainingReport().UserAttend("7", "", "2025-04-01");
            // With an empty start date, only the upper-bound condition is expected.
            Assert.Contains("B.AssessDate Is Not Null  \n And DATEDIFF(day,''20250401'',B.AssessDate)<=0 \n ' ", DataSource.LastSql);
            Assert.Contains("declare @sql varchar(max)", DataSource.LastSql);
            new TrainingReport().DepartmentRatingSummary("7", "");
            // With an empty second argument, the statement falls back to the current year.
            Assert.Contains("Select @Year=" + DateTime.Now.Year + "\n", DataSource.LastSql);
            // A user id that is not a number throws before any statement is built.
            Assert.Throws<FormatException>(() => new TrainingReport().UserRating("7 or 1=1", "", ""));
        }

        [Fact]
        public void NonNumericPostIsNotPutIntoTheStatement()
        {
            Login();
            // Login left LastSql empty, so an empty string here shows that no statement was run
            // for the rejected post.
            Assert.Empty(new TrainingReport().PostRating("7", "3' or '1'='1").Columns);
            Assert.Equal(string.Empty, DataSource.LastSql);
            new TrainingReport().PostRating("7", "12");
            Assert.Contains("select @PostID ='12' \n", DataSource.LastSql);
        }
    }
}
