/*
 * Reads and writes the transport planning data in MariaDB for the site's pages: rostered employees
 * for a shift, the four-table data set the route planner fills in, the login behind a session, and
 * widget layouts. Each public query builds its SQL from the shared shift filter and passes through
 * the shift-aware Fill overload, which adds the five shift parameters and hands off to the basic
 * Fill. Every call opens its own connection through Connect and closes it before returning, so no
 * connection state is shared between calls.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace BusinessFacade
{
    /// <summary>
    /// The pages' access to the transport data in MariaDB.
    /// </summary>
    public static class ConfigurationFacade
    {
        const string ShiftFilter = " FROM ShiftRoster r JOIN Employees e ON e.EmployeeId = r.EmployeeId"
            + " WHERE e.OrgId = @OrgId AND r.ShiftDate = @ShiftDate AND (@TripMode IS NULL OR r.TripMode = @TripMode)"
            + " AND (@ShiftIn IS NULL OR r.ShiftIn = @ShiftIn) AND (@ShiftOut IS NULL OR r.ShiftOut = @ShiftOut)";

        // The same shift, its employees with the vehicles they are allocated to.
        static readonly string AllocatedFilter = ShiftFilter.Replace(" WHERE", " JOIN Vehicles v ON v.VehicleId = r.VehicleId WHERE");

        /// <summary>
        /// The employees rostered for that date, shift and trip mode; a null shift time or trip mode means any.
        /// </summary>
        public static DataSet GetShiftEmployees(TimeSpan? shiftIn, TimeSpan? shiftOut, DateTime shiftDate,
            long? employeeId, string employeeName, long? vehicleId, string tripMode, long orgId)
        {
            // Times come back as hours and minutes, for example 08:00, and the name matches
            // anywhere in EmployeeName because of the % on both sides. A null for any of the three
            // extra filters becomes DBNull, which disables that filter.
            return Fill("SELECT e.EmployeeId, e.EmployeeName, TIME_FORMAT(r.ShiftIn, '%H:%i') AS ShiftIn,"
                + " TIME_FORMAT(r.ShiftOut, '%H:%i') AS ShiftOut, r.TripMode, e.Latitude, e.Longitude" + ShiftFilter
                + " AND (@EmployeeId IS NULL OR e.EmployeeId = @EmployeeId)"
                + " AND (@EmployeeName IS NULL OR e.EmployeeName LIKE CONCAT('%', @EmployeeName, '%'))"
                + " AND (@VehicleId IS NULL OR r.VehicleId = @VehicleId) ORDER BY e.EmployeeId",
                shiftIn, shiftOut, shiftDate, tripMode, orgId,
                new MySqlParameter("@EmployeeId", (object)employeeId ?? DBNull.Value),
                new MySqlParameter("@EmployeeName", (object)employeeName ?? DBNull.Value),
                new MySqlParameter("@VehicleId", (object)vehicleId ?? DBNull.Value));
        }

        /// <summary>
        /// Table 0: the shift asked for; table 1: the vehicles allocated to it; table 2: their
        /// employees with each vehicle's start point; table 3: the organisation's peak settings.
        /// The empty columns are filled by the route planning page.
        /// </summary>
        public static DataSet GetRouteOptimization(TimeSpan? shiftIn, TimeSpan? shiftOut, DateTime shiftDate, string tripMode, long orgId)
        {
            // All four statements run in one command and share one parameter set, so the DataSet
            // gets one table per result set, in statement order. Table 0 simply echoes the
            // request. The inner join to Vehicles yields one row per rostered employee, and
            // DISTINCT collapses these to one row per vehicle. CAST(NULL AS CHAR) creates
            // string-typed columns that are null in every row. Table 2 is ordered by vehicle and
            // then SequenceNo, which gives each vehicle's stops in their stored order.
            return Fill("SELECT @ShiftDate AS ShiftDate, @ShiftIn AS ShiftIn, @ShiftOut AS ShiftOut, @TripMode AS TripMode;"
                + " SELECT DISTINCT v.VehicleId, v.RatePerKM, CAST(NULL AS CHAR) AS TripTime, CAST(NULL AS CHAR) AS Distance,"
                + " CAST(NULL AS CHAR) AS TripCost, CAST(NULL AS CHAR) AS VehicleStartTime" + AllocatedFilter
                + " ORDER BY v.VehicleId;"
                + " SELECT r.VehicleId, r.EmployeeId, e.Latitude, e.Longitude, v.StartLatitude AS FromLatitude, v.StartLongitude AS FromLongitude,"
                + " r.SequenceNo, CAST(NULL AS CHAR) AS EmpDistance, CAST(NULL AS CHAR) AS PickupTime" + AllocatedFilter
                + " ORDER BY r.VehicleId, r.SequenceNo;"
                + " SELECT MorningPeakFrom, MorningPeakTo, EveningPeakFrom, EveningPeakTo, PeakSpeed, NonPeakSpeed,"
                + " CAST(NULL AS CHAR) AS TotalDistance, CAST(NULL AS CHAR) AS TotalCost FROM Organisations WHERE OrgId = @OrgId",
                shiftIn, shiftOut, shiftDate, tripMode, orgId);
        }

        /// <summary>
        /// The user signed in under that session.
        /// </summary>
        public static void LoadLoginDetails(string sessionId, ref DataTable dtLoginDetails)
        {
            // An unknown session gives a table with no rows rather than null, because the adapter
            // still creates the table for the single SELECT.
            dtLoginDetails = Fill("SELECT u.UserId, u.UserName, u.UserGroupId, u.OrgId FROM UserSessions s"
                + " JOIN Users u ON u.UserId = s.UserId WHERE s.SessionId = @SessionId",
                new MySqlParameter("@SessionId", sessionId)).Tables[0];
        }

        /// <summary>
        /// Stores where that user placed that widget, replacing the earlier layout.
        /// </summary>
        public static void SaveWidgets(int userId, int column, int order, int collapsed, string widgetId)
        {
            // REPLACE deletes any existing row that shares a primary or unique key with the new
            // one and then inserts it, so a repeated save leaves one row per key.
            using (MySqlConnection connection = Connect())
            using (MySqlCommand command = new MySqlCommand("REPLACE INTO Widgets (UserId, WidgetId, ColumnNo, OrderNo, Collapsed)"
                + " VALUES (@UserId, @WidgetId, @ColumnNo, @OrderNo, @Collapsed)", connection))
            {
                command.Parameters.AddWithValue("@UserId", userId);
                command.Parameters.AddWithValue("@WidgetId", widgetId);
                command.Parameters.AddWithValue("@ColumnNo", column);
                command.Parameters.AddWithValue("@OrderNo", order);
                command.Parameters.AddWithValue("@Collapsed", collapsed);
                command.ExecuteNonQuery();
            }
        }

        static DataSet Fill(string sql, TimeSpan? shiftIn, TimeSpan? shiftOut, DateTime shiftDate, string tripMode, long orgId,
            params MySqlParameter[] filters)
        {
            // The caller's filters come first, followed by the five shift parameters that every
            // shift query uses. Null shift times become DBNull so the filter's IS NULL branch
            // matches any time. ShiftDate keeps only the date part, so a value of 14:30 on a day
            // compares equal to that day.
            return Fill(sql, filters.Concat(new[] { new MySqlParameter("@ShiftIn", (object)shiftIn ?? DBNull.Value),
                new MySqlParameter("@ShiftOut", (object)shiftOut ?? DBNull.Value), new MySqlParameter("@ShiftDate", shiftDate.Date),
                new MySqlParameter("@TripMode", tripMode), new MySqlParameter("@OrgId", orgId) }).ToArray());
        }

        static DataSet Fill(string sql, params MySqlParameter[] parameters)
        {
            // The connection is closed when the using block ends, which is after the adapter has
            // read every result set. The DataSet that is returned is disconnected from the
            // database.
            using (MySqlConnection connection = Connect())
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                DataSet ds = new DataSet();
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }

        static MySqlConnection Connect()
        {
            // The connection string comes from the "TransportDb" entry in configuration. The
            // connection is returned already open, and the caller owns it and must dispose it.
            MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["TransportDb"].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
