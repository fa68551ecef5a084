/*
 * Drives the web app's production-task and time-registration pages over HTTP and checks both the
 * returned HTML and the records those pages leave in the shared database. TaskApp builds one scene
 * before any test runs and signs in one user: shifts, a work center with machine M1, three
 * processes with norms, a work order with a BOM and schedules, and lots of FARBA in MG. TaskTests
 * gets that one instance through IClassFixture, so every test posts forms on the same signed-in
 * client and sees what earlier tests wrote. Tests therefore make their own employees, and the test
 * that closes the work order reopens it at its end.
 */
using System;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Xunit;
using Employee = Lorvirix.Manufacture.Business.Employee;
using User = Lorvirix.Manufacture.Business.User;
using MachineState = Lorvirix.Manufacture.Business.MachineState;
using DocumentState = Lorvirix.Manufacture.Business.DocumentState;

namespace Tests.Web
{
    /// <summary>
    /// The started app signed in as a production user, over a work order of FARBA with one
    /// operation (cutting, on machine M1 of work center TL1) planned by a schedule, a second
    /// operation (assembly, labour time only) whose schedule is already done (hidden by the line
    /// visibility expression of TaskLayout.json), a process outside work orders (cleaning), and
    /// lots of FARBA in the main store MG.
    /// </summary>
    public sealed class TaskApp : IDisposable
    {
        /// <summary>
        /// Set once in the constructor; the tests read them for the ids they post and for looking
        /// records up.
        /// </summary>
        public readonly WebApp App;
        public readonly WorkCenter WorkCenter;
        public readonly Machine Machine;
        public readonly Process Process;
        public readonly Process Cleaning;
        public readonly RoutingLine RoutingLine;
        /// <summary>
        /// The one schedule the task list shows: PlanQty 10 against the cutting routing line on M1.
        /// </summary>
        public readonly Schedule Schedule;
        /// <summary>
        /// The labour-time-only assembly routing line; tests register on it directly, not through
        /// its schedule.
        /// </summary>
        public readonly RoutingLine Assembly;
        public readonly ScrapLine Scrap;
        public readonly Event Event;

        /// <summary>
        /// Order matters: each Saved call needs the ids of objects saved before it, so the work
        /// center comes before the machine and processes, processes before norms and routing lines,
        /// and the routing line before the BOM lines that point to it.
        /// </summary>
        public TaskApp()
        {
            // Database "web_task" on port 5204, with the extra lines merged into Settings.ini. The
            // RL and PR prefixes are what scanned codes start with in Start and in the time-sheet
            // test, and MachineList = Norm has the machine page list machines from the norms saved
            // below.
            App = new WebApp("web_task", 5204,
                "[Prefix]\nEmployeePrefix = EM\nRoutingLinePrefix = RL\nProcessPrefix = PR\n" +
                "[Rcp]\nRcpMode = TimeSheet,Labor\nAllowConcurrentOperations = MultipleOperations\nMachineSelectionInRCP = true\nMachineList = Norm\n");
            // The three shifts cover the whole day, the last crossing midnight; the registration
            // test expects a started labor's shift to be one of them.
            foreach (var shift in new[] { new[] { "I", "06:00", "14:00" }, new[] { "II", "14:00", "22:00" }, new[] { "III", "22:00", "06:00" } })
                Saved(new EmployeeShift { Shortcut = shift[0], Start = shift[1], End = shift[2] });
            WorkCenter = Saved(new WorkCenter { Shortcut = "TL1", Name = "Tłocznia", State = WorkCenterStates.Active });
            Machine = Saved(new Machine { Shortcut = "M1", Name = "Prasa", WorkCenterId = WorkCenter.Id, State = MachineState.Active });
            // WoQtyExceed = Denied is what makes a registration of 50 against the line's plan of
            // 10 fail in CheckedMistakesGiveTheirMessages.
            Process = Saved(new Process
            {
                Shortcut = "CIE", Name = "Cięcie", WorkCenterId = WorkCenter.Id, WoQtyExceed = ChoiceOption.Denied,
                QuanityMethod = QuanityMethodType.DirectRegistration, TimeLogging = TimeRegistrationMethod.Auto
            });
            // LaborTimeOnly has the register page ask for minutes instead of a start and stop,
            // which EmployeeWorkTimeOfACrewMemberIsSavedAsEntered relies on.
            var assembly = Saved(new Process
            {
                Shortcut = "MON", Name = "Montaż", WorkCenterId = WorkCenter.Id,
                QuanityMethod = QuanityMethodType.ByQty, TimeLogging = TimeRegistrationMethod.LaborTimeOnly
            });
            Cleaning = Saved(new Process
            {
                Shortcut = "SPR", Name = "Sprzątanie", WorkCenterId = WorkCenter.Id,
                QuanityMethod = QuanityMethodType.ByQty, TimeLogging = TimeRegistrationMethod.Auto
            });
            // Each process gets a norm on M1 with priority 1, so M1 has a norm whichever of them
            // is scanned.
            Saved(new Norm { ProcessId = Cleaning.Id, MachineId = Machine.Id, Priority = 1 });
            Saved(new Norm { ProcessId = Process.Id, MachineId = Machine.Id, Priority = 1 });
            Saved(new Norm { ProcessId = assembly.Id, MachineId = Machine.Id, Priority = 1 });
            var item = Saved(new Item { Article = Article.Get("FARBA"), Type = ItemType.Manufacture });
            var type = Saved(new WorkOrderType
            {
                Symbol = "ZP", InputDocumentDef = DocumentDef.Get("PZ"), OutputDocumentDef = DocumentDef.Get("WZ"),
                OutputDocumentState = DocumentState.Approved
            });
            var workOrder = Saved(new WorkOrder { Shortcut = "ZP/T1", WorkOrderType = type, WorkOrderState = WorkOrderState.Active });
            var line = Saved(new WorkOrderLine { WorkOrder = workOrder, Item = item, PlanQty = 10, Um = "szt" });
            // One BOM on the order's line, with FARBA both as its product and as its material.
            var bom = new WorkOrderBOM { Shortcut = "ZP/T1", Item = item, BatchSize = 1, WorkOrderLine = line };
            var output = bom.AddLine(item, 1, false, true);
            output.Store = Store.Get("MG");
            // Material at 2 per product: for the line's plan of 10 the move step puts 20 on PR,
            // and returning what 2 products need takes back 4.
            var input = bom.AddLine(item, 2, true, false);
            input.Store = Store.Get("MG");
            Saved(bom);
            RoutingLine = Saved(new RoutingLine { Process = Process, WorkOrderBOM = bom, Quantity = 1, Um = "szt" });
            Assembly = Saved(new RoutingLine { Process = assembly, WorkOrderBOM = bom, Quantity = 1, Um = "szt" });
            // Both BOM lines are tied to the cutting routing line, which is how the test finds the
            // material later, picking the input one by its Input flag.
            foreach (var bomLine in new[] { output, input })
            {
                bomLine.RoutingLineId = RoutingLine.Id;
                Saved(bomLine);
            }
            Schedule = Saved(new Schedule { WorkOrder = workOrder, WorkOrderLine = line, RoutingLine = RoutingLine, Machine = Machine, StartDate = DateTime.Today, PlanQty = 10 });
            // PlanQty 0 keeps "[LaborQty] < [PlanQty]" false (0 < 0), which hides this assembly
            // schedule from the task list.
            Saved(new Schedule { WorkOrder = workOrder, WorkOrderLine = line, RoutingLine = Assembly, Machine = Machine, StartDate = DateTime.Today, PlanQty = 0, Description = "gotowy" });
            // materials: lots of FARBA received into MG on another order; work in progress goes to PR
            ManufactureModule.Settings.DefaultWorkInputStore = Store.Get("PR");
            // A second order whose only job is to bring stock into MG, so the tested order's own
            // records stay untouched.
            var stockOrder = Saved(new WorkOrder { Shortcut = "ZP/M", WorkOrderType = type, WorkOrderState = WorkOrderState.Active });
            var stockBom = new WorkOrderBOM { Shortcut = "ZP/M", Item = item, BatchSize = 1, WorkOrderLine = Saved(new WorkOrderLine { WorkOrder = stockOrder, Item = item, PlanQty = 100, Um = "szt" }) };
            var received = stockBom.AddLine(item, 1, false, true);
            received.Store = Store.Get("MG");
            Saved(stockBom);
            // L-1 is received before L-2, which makes it the older lot that FIFO takes first: of
            // 35 in MG, a move of 20 takes all 5 of L-1 and 15 of L-2.
            foreach (var lot in new[] { Tuple.Create("L-1", 5m), Tuple.Create("L-2", 30m) })
            {
                // The tuple gives the lot's shortcut and quantity; the input document then books
                // the receipt into the receipt's store and must succeed, or the constructor stops
                // with its message.
                var receipt = Saved(WorkOrder.CreateIssue(received, lot.Item2, 0, null, lot.Item1));
                var document = HMDocument.CreateIssueInputDocument(new IssueParams(type), new[] { receipt }, stockOrder, receipt.Store);
                Assert.True(document.Succeed, document.ToString());
            }
            // The scrap reason and the downtime event that the scrap test adds by id.
            Scrap = Saved(new ScrapLine { Shortcut = "RYS", Name = "Rysa" });
            Event = Saved(new Event { Shortcut = "AW", Name = "Awaria" });
            // The user is created with full rights and bound to an employee; SignIn puts a forms
            // ticket in the client's cookies, so every later Get and Post is made as this user.
            App.SignIn(App.CreateUser("mistrz", Employee("Adam", "Mistrz")));
        }

        /// <summary>
        /// A fresh active employee; tests call it for each worker so their labors don't mix with
        /// those of other tests on the same database.
        /// </summary>
        public Employee Employee(string firstName, string lastName)
        {
            return Saved(new Employee { FirstName = firstName, LastName = lastName, State = EmployeeState.Active });
        }

        /// <summary>
        /// Saves and asserts success, with the type name in the failure message; returns the same
        /// object so it can be assigned in one expression.
        /// </summary>
        public static T Saved<T>(T dbObject) where T : DbObject
        {
            var result = dbObject.Save();
            Assert.True(result.Succeed, typeof(T).Name + ": " + result);
            return dbObject;
        }

        /// <summary>
        /// Stops the app's host process and restores the data provider the test process had before.
        /// </summary>
        public void Dispose()
        {
            App.Dispose();
        }
    }

    /// <summary>
    /// The Worm collection keeps these tests from running alongside others that also switch the
    /// static data provider.
    /// </summary>
    [Collection("Worm")]
    public sealed class TaskTests : IClassFixture<TaskApp>
    {
        /// <summary>
        /// Shared fixture: tests read its objects and add their own employees through it.
        /// </summary>
        private readonly TaskApp _t;
        private readonly WebApp _app;

        public TaskTests(TaskApp t)
        {
            _t = t;
            _app = t.App;
        }

        /// <summary>
        /// The newest labor of the employee by Id, or null when it has none, which is how the crew
        /// test sees a deleted record.
        /// </summary>
        private static EmployeeLabor Labor(Employee employee)
        {
            return DbObject<EmployeeLabor>.Where(l => l.EmployeeId == employee.Id).Load().OrderBy(l => l.Id).LastOrDefault();
        }

        /// <summary>The crew (or one worker) scans the operation's routing line and starts work on it.</summary>
        private EmployeeLabor Start(params Employee[] crew)
        {
            // Flattens the crew to alternating form names and values, e.g. two employees give
            // EmployeeIds[0], first id, EmployeeIds[1], second id, the shape Post expects.
            var ids = crew.Select((e, i) => new[] { "EmployeeIds[" + i + "]", e.Id.ToString() }).SelectMany(p => p).ToArray();
            // RL plus the routing line id is the operation's scanned code; the app answers by
            // redirecting to the machine choice.
            var machines = _app.Post("TimeRegistration/SelectAction", ids.Concat(new[] { "scanedCode", "RL" + _t.RoutingLine.Id }).ToArray());
            // the machine is chosen from the norms of the process
            Assert.Contains("/TimeRegistration/Machine", _app.LastUri.AbsolutePath);
            Assert.Contains("M1 - (Prasa)", machines);
            // The same crew and routing line go with every later step, since each page rebuilds
            // its model from the posted form.
            var fields = ids.Concat(new[] { "RoutingLineId", _t.RoutingLine.Id.ToString() }).ToArray();
            Assert.Contains("Start", _app.Post("TimeRegistration/Machine", fields.Concat(new[] { "SelectedMachineId", _t.Machine.Id.ToString() }).ToArray()));
            Assert.Contains("/TimeRegistration/Register", _app.LastUri.AbsolutePath);
            // The Start button opens the labor; Labor then reads it back for the first crew
            // member, with no finish date while it runs.
            _app.Post("TimeRegistration/Register", fields.Concat(new[] { "MachineId", _t.Machine.Id.ToString(), "submitBtn", "Start" }).ToArray());
            var labor = Labor(crew[0]);
            Assert.Null(labor.FinishDate);
            return labor;
        }

        [Fact]
        public void TaskListFiltersByWorkCenterMachineAndDateAndShowsTheActionsOfALine()
        {
            Assert.Contains("Tłocznia", _app.Get("Task/WorkCenter"));
            // Choosing the work center adds the ST: filter to the list; CIE is the cutting
            // schedule.
            var page = _app.Post("Task/WorkCenter", "WorkCenterId", _t.WorkCenter.Id.ToString(), "submitBtn", "Dalej");
            Assert.Contains("ST:", page);
            Assert.Contains("CIE", page);
            // the done schedule of the assembly fails the layout's "[LaborQty] < [PlanQty]"
            Assert.DoesNotContain("MON", page);

            Assert.Contains("Prasa", _app.Get("Task/Machine"));
            Assert.Contains("MA:", _app.Post("Task/Machine", "MachineId", _t.Machine.Id.ToString(), "submitBtn", "Dalej"));
            // Task/Date gives a different view on each Get: the next one is the overdue view,
            // where today's CIE schedule is not listed, and the one after that lists it again.
            Assert.Contains("na dziś", _app.Get("Task/Date"));
            var overdue = _app.Get("Task/Date");
            Assert.Contains("zaległe", overdue);
            Assert.DoesNotContain("CIE", overdue);
            Assert.Contains("CIE", _app.Get("Task/Date"));
            // Clear drops the machine filter, so its MA: marker is gone.
            Assert.DoesNotContain("MA:", _app.Post("Task/Machine", "submitBtn", "Clear"));

            // the only line is chosen at once: its details with the actions of the layout
            var details = _app.Post("Task/Index", "ScheduleId", _t.Schedule.Id.ToString());
            Assert.Contains("Szczegóły", details);
            Assert.Contains("Przenieś na PWT", details);
            Assert.Contains("Task/Issue?ScheduleId=" + _t.Schedule.Id, details);
            // "Zamknięcie" shows only once work was registered on the schedule ("[LaborQty] > 0")
            Assert.DoesNotContain("Zamknięcie", details);
            // a caller's target for the chosen line, and work registered on it from the details
            _app.Post("Task/Index", "ScheduleId", _t.Schedule.Id.ToString(), "ChoosedUrl", "/Task/Usage?scheduleId={0}");
            Assert.Equal("/Task/Usage?scheduleId=" + _t.Schedule.Id, _app.LastUri.PathAndQuery);
            // Registering from the details first asks for an employee, and the schedule id rides
            // along in the query.
            Assert.Contains("Zeskanuj/wprowad kod pracownika", _app.Get("Task/Register?ScheduleId=" + _t.Schedule.Id));
            Assert.Contains("scheduleId=" + _t.Schedule.Id, _app.LastUri.Query);
        }

        /// <summary>
        /// Sums the Quantity of all stock rows of the store, or of one lot only when lot is given;
        /// global:: is needed because this method's own name hides the Stock type.
        /// </summary>
        private static decimal Stock(string store, string lot = null)
        {
            var storeId = Store.Get(store).Id;
            return (decimal)DbObject<global::Hydra.Enova.Stock>.Where(s => s.StoreId == storeId).Load().Where(s => lot == null || s.LotGroup.Shortcut == lot).Sum(s => s.Quantity);
        }

        [Fact]
        public void WorkInProgressMovesReturnsUsesIssuesAndCloses()
        {
            // Moves, returns, uses, issues and closes in this order, each step working on the
            // stock the previous one left on PR.
            var schedule = _t.Schedule.Id.ToString();
            var routingLineId = _t.RoutingLine.Id;
            // Of the two BOM lines on the cutting routing line, the input one is the material
            // these pages move.
            var input = DbObject<BOMLine>.Where(l => l.RoutingLineId == routingLineId).Load().Single(l => l.Input).Id.ToString();
            var path = "?ScheduleId=" + schedule;
            var line = new[] { "ScheduleId", schedule, "BomLineId", input };

            // to the production store (PR) the 20 szt that the plan needs, by FIFO from lots L-1 (5) and L-2 (30)
            Assert.Contains("Wg FIFO", _app.Get("Task/Move" + path));
            // Fifo only proposes the lots and shows the Przenieś button; nothing moves until the
            // second post.
            Assert.Contains("value=\"Przenieś\"", _app.Post("Task/Move" + path, line.Concat(new[] { "PlanQty", "10", "submitBtn", "Fifo" }).ToArray()));
            var moved = _app.Post("Task/Move" + path, line.Concat(new[] { "PlanQty", "10", "submitBtn", "Przenieś" }).ToArray());
            Assert.Contains("/Task/Details", _app.LastUri.AbsolutePath);
            Assert.Contains("Przeniesiono na magazyn PR: FARBA 20", moved);
            // MG had 35; moving 20 leaves 15.
            Assert.Equal(20m, Stock("PR"));
            Assert.Equal(15m, Stock("MG"));

            // back to MG what 2 products need
            Assert.Contains("value=\"Potwierdź\"", _app.Post("Task/Return" + path, line.Concat(new[] { "ProductQty", "2", "submitBtn", "Fifo" }).ToArray()));
            // 2 products times 2 per product is 4 back to MG, so PR drops from 20 to 16; the
            // asserts below show these 4 came from L-1, which keeps 1.
            Assert.Contains("Zwrócono z magazynu PR: FARBA 4", _app.Post("Task/Return" + path, line.Concat(new[] { "ProductQty", "2", "submitBtn", "Potwierdź" }).ToArray()));
            Assert.Equal(16m, Stock("PR"));

            // usage of the lot L-2 chosen by hand
            var lotId = LotGroup.Get("L-2", Article.Get("FARBA")).Id.ToString();
            Assert.Contains("Alokuj", _app.Post("Task/Usage" + path, line.Concat(new[] { "submitBtn", "Allocate" }).ToArray()));
            // The allocation form names the model and the address to go back to, and the lot
            // chosen by hand.
            var allocate = new[] { "ScheduleId", schedule, "BomLineId", input, "ParentModel", typeof(Logistyka.Web.Models.WorkInProgress.Usage).FullName,
                "ReturnUrl", "/Task/Usage?scheduleId=" + schedule, "CurrentLotId", lotId };
            _app.Post("Task/Allocate", allocate.Concat(new[] { "submitBtn", "AllocateLot" }).ToArray());
            _app.Post("Task/Allocate", allocate.Concat(new[] { "submitBtn", "AllocateLot" }).ToArray());   // pressed again: the lot keeps 15
            // Body and last address are joined so the check holds whether Wskaż returns the usage
            // page or redirects to it.
            Assert.Contains("/Task/Usage", _app.Post("Task/Allocate", allocate.Concat(new[] { "submitBtn", "Wskaż" }).ToArray()) + _app.LastUri);
            // Allocation alone moves no stock: PR still holds 1 of L-1 and 15 of L-2.
            Assert.Equal(new[] { 1m, 15m }, new[] { Stock("PR", "L-1"), Stock("PR", "L-2") });
            Assert.Contains("Rozliczono zużycie: FARBA 15", _app.Post("Task/Usage" + path, line.Concat(new[] { "submitBtn", "Potwierdź" }).ToArray()));
            // the ERP document books the allocated lot, not the older one, which keeps its stock
            var booked = DbObject<HMDocumentLot>.Where(l => l.Lot == "L-2").Load().Single(l => l.DocumentLine.Document.Name == "WZ").DocumentLine;
            // The document's ForeignId leads to the store document on the ERP side, which has a
            // single line.
            var erpLine = DbObject<StoreDocument>.Get(booked.Document.ForeignId).Lines.Single();
            Assert.Equal("L-2 15", erpLine.LotGroup.Shortcut + " " + erpLine.Quantity);
            Assert.Equal(new[] { 1m, 0m }, new[] { Stock("PR", "L-1"), Stock("PR", "L-2") });

            // the product received into its lot of the layout's template, then the order closed with the rest used
            Assert.Contains("Ilość musi być większa od zera", _app.Post("Task/Issue" + path, "ScheduleId", schedule, "ToIssueQty", "0", "submitBtn", "Potwierdź"));
            // The received lot is named after the order shortcut and the schedule id.
            Assert.Contains("Przyjęto FARBA 4 szt, partia ZP/T1-" + schedule, _app.Post("Task/Issue" + path, "ScheduleId", schedule, "ToIssueQty", "4", "submitBtn", "Potwierdź"));
            Assert.Contains("ZP/T1-" + schedule, _app.Post("Task/Issue" + path, "ScheduleId", schedule, "submitBtn", "Lista"));
            Assert.Contains("/Task/LotList", _app.LastUri.AbsolutePath);
            Assert.Contains("1 Lista:", _app.Get("Task/Close" + path));
            var closed = _app.Post("Task/Close" + path, "ScheduleId", schedule, "submitBtn", "Potwierdź");
            // Close may answer with a question first; when its page lacks the closing message, OK
            // confirms it.
            if (!closed.Contains("Zamknięto zlecenie"))
                closed = _app.Post("Task/Close" + path, "ScheduleId", schedule, "submitBtn", "OK");
            Assert.Contains("Zamknięto zlecenie ZP/T1", closed);
            // The 1 of L-1 still on PR goes with the close, so PR ends at 0.
            Assert.Equal(0m, Stock("PR"));
            var order = DbObject<WorkOrder>.Get(_t.Schedule.WorkOrderId);
            Assert.Equal(WorkOrderState.Closed, order.WorkOrderState);
            // The Move page now refuses the closed order.
            Assert.Contains("Zlecenie zostało zamknięte.", _app.Get("Task/Move" + path));
            // the other jobs go on working on the order
            order.WorkOrderState = WorkOrderState.Active;
            TaskApp.Saved(order);
        }

        [Fact]
        public void RegistersTimeFromStartToStopAndResumesTheUnfinishedOperation()
        {
            // A new worker, so the labor and time sheet found for him are the ones this test
            // makes.
            var worker = _t.Employee("Piotr", "Wrona");
            var id = worker.Id.ToString();
            Assert.Contains("Zeskanuj/wprowad kod pracownika", _app.Get("TimeRegistration/AddEmployee"));
            // CurrentEmployeeId adds the scanned employee to the list; Dalej with EmployeeIds[0]
            // then goes on to the operation scan.
            Assert.Contains("Piotr Wrona", _app.Post("TimeRegistration/AddEmployee", "CurrentEmployeeId", id));
            Assert.Contains("Zeskanuj kod czynności", _app.Post("TimeRegistration/AddEmployee", "EmployeeIds[0]", id, "submitBtn", "Dalej"));
            var labor = Start(worker);
            Assert.Equal(_t.Machine.Id, labor.MachineId);
            Assert.Contains(labor.Shift, new[] { "I", "II", "III" });

            // back at the terminal, the worker gets his unfinished operation to choose
            var choose = _app.Post("TimeRegistration/AddEmployee", "CurrentEmployeeId", id);
            Assert.Contains("/TimeRegistration/ChooseOperation", _app.LastUri.AbsolutePath);
            Assert.Contains("CIE (Cięcie) zlecenie ZP/T1", choose);
            Assert.Contains("Zakończ", _app.Get($"TimeRegistration/Register/{id}?routingLineId={_t.RoutingLine.Id}&laborId={labor.Id}&machineId={_t.Machine.Id}"));
            // The start date goes back as yyyy-MM-dd HH:mm:ss with 2 good and 1 scrap; these land
            // on the work order labor that the employee labor points to.
            var summary = _app.Post("TimeRegistration/Register", "EmployeeIds[0]", id, "RoutingLineId", _t.RoutingLine.Id.ToString(), "MachineId", _t.Machine.Id.ToString(),
                "StartDate", labor.StartDate.ToString("yyyy-MM-dd HH:mm:ss"), "GoodQty", "2", "ScrapQty", "1", "submitBtn", "Zakończ");

            Assert.Contains("Podsumowanie", summary);
            Assert.Contains("Zakończono rejestrowanie czyności:CIE dla pracowników: Piotr Wrona", summary);
            labor = DbObject<EmployeeLabor>.Get(labor.Id);
            Assert.NotNull(labor.FinishDate);
            var work = DbObject<WorkOrderLabor>.Get(labor.WorkOrderLaborId);
            Assert.Equal(2m, work.LaborQty);
            Assert.Equal(1m, work.ScrapQty);

            // a process outside work orders (time sheet): scanned with its prefix, started, then finished
            var process = _t.Cleaning.Id.ToString();
            var machine = _t.Machine.Id.ToString();
            _app.Post("TimeRegistration/SelectAction", "EmployeeIds[0]", id, "scanedCode", "PR" + process);
            Assert.Contains("/TimeRegistration/Machine", _app.LastUri.AbsolutePath);
            _app.Post("TimeRegistration/Machine", "EmployeeIds[0]", id, "ProcessId", process, "SelectedMachineId", machine);
            _app.Post("TimeRegistration/Register", "EmployeeIds[0]", id, "ProcessId", process, "MachineId", machine, "submitBtn", "Start");
            // Single holds because this worker has started only this one time sheet.
            var sheet = DbObject<EmployeeTimeSheet>.Where(t => t.EmployeeId == worker.Id).Load().Single();
            Assert.Null(sheet.FinishDate);
            Assert.Contains("SPR (Sprzątanie) maszyna Prasa", _app.Post("TimeRegistration/AddEmployee", "CurrentEmployeeId", id));
            Assert.Contains("Zakończ", _app.Get($"TimeRegistration/Register/{id}?processId={process}&laborId={sheet.Id}&machineId={machine}"));
            Assert.Contains("Zakończono rejestrowanie czyności:SPR", _app.Post("TimeRegistration/Register", "EmployeeIds[0]", id, "ProcessId", process, "MachineId", machine,
                "StartDate", sheet.StartDate.ToString("yyyy-MM-dd HH:mm:ss"), "GoodQty", "1", "submitBtn", "Zakończ"));
            Assert.NotNull(DbObject<EmployeeTimeSheet>.Get(sheet.Id).FinishDate);
        }

        [Fact]
        public void CrewOfAWorkCenterJoinsAndLeavesTheRunningOperation()
        {
            var ewa = _t.Employee("Ewa", "Lis");
            var jan = _t.Employee("Jan", "Kos");
            // Posting an employee to TimeRegistration/Staff adds her to the crew, which
            // AddEmployee then shows under Obsada.
            Assert.Contains("Obsada stanowiska", _app.Get("Task/Staff"));
            Assert.Contains("Ewa Lis", _app.Post("TimeRegistration/Staff", "CurrentEmployeeId", ewa.Id.ToString()));
            Assert.Contains("Obsada", _app.Get("TimeRegistration/AddEmployee"));
            _app.Post("TimeRegistration/AddEmployee", "submitBtn", "Dalej");
            var running = Start(ewa);

            // who joins a working crew starts now (or since the crew's start)
            Assert.Contains("Jak dodać pracownika do obsady?", _app.Post("TimeRegistration/Staff", "CurrentEmployeeId", jan.Id.ToString()));
            _app.Post("TimeRegistration/Staff", "CurrentEmployeeId", jan.Id.ToString(), "submitBtn", "StartWorkNow");
            Assert.Equal(_t.RoutingLine.Id, Labor(jan).RoutingLineId);
            Assert.Null(Labor(jan).FinishDate);
            // who leaves: didn't work (the record goes), or worked until now (finished)
            Assert.Contains("Co robił pracownik?", _app.Post("TimeRegistration/Staff", "remove", "Jan Kos"));
            Assert.DoesNotContain("Jan Kos", _app.Post("TimeRegistration/Staff", "CurrentEmployeeId", jan.Id.ToString(), "submitBtn", "DidnWork"));
            Assert.Null(Labor(jan));
            _app.Post("TimeRegistration/Staff", "remove", "Ewa Lis");
            // WorkUntillNow instead finishes Ewa's running labor and drops her from the crew.
            _app.Post("TimeRegistration/Staff", "CurrentEmployeeId", ewa.Id.ToString(), "submitBtn", "WorkUntillNow");
            Assert.NotNull(DbObject<EmployeeLabor>.Get(running.Id).FinishDate);
            Assert.DoesNotContain("Ewa Lis", _app.Get("TimeRegistration/Staff"));
        }

        [Fact]
        public void ScrapsAndEventsWhileWorkingAreSavedWithTheLabor()
        {
            var worker = _t.Employee("Olga", "Sowa");
            var id = worker.Id.ToString();
            var labor = Start(worker);
            // The register form's fields, sent on every post so the scrap and event pages can
            // rebuild the running registration.
            var fields = new[] { "EmployeeIds[0]", id, "RoutingLineId", _t.RoutingLine.Id.ToString(), "MachineId", _t.Machine.Id.ToString(), "StartDate", labor.StartDate.ToString("yyyy-MM-dd HH:mm:ss"), "GoodQty", "1" };

            Assert.Contains("Lista braków", _app.Post("TimeRegistration/Register", fields.Concat(new[] { "lista", "Scraps" }).ToArray()));
            // addId adds a reason by id; an unknown id answers with a message naming it.
            Assert.Contains("Rysa", _app.Post("TimeRegistration/Scrap", fields.Concat(new[] { "addId", _t.Scrap.Id.ToString() }).ToArray()));
            Assert.Contains("Nie znaleziono przyczyny braku o Id:999999", _app.Post("TimeRegistration/Scrap", fields.Concat(new[] { "addId", "999999" }).ToArray()));
            var scraps = new[] { "Scraps[0].Id", _t.Scrap.Id.ToString(), "Scraps[0].Name", "Rysa", "Scraps[0].Quantity", "2" };
            // Powrót goes back to the register page with its Zakończ button, keeping the 2 pieces
            // of RYS.
            Assert.Contains("Zakończ", _app.Post("TimeRegistration/Scrap", fields.Concat(scraps).Concat(new[] { "submitBtn", "Powrót" }).ToArray()));
            Assert.Contains("Lista przestojów", _app.Post("TimeRegistration/Register", fields.Concat(scraps).Concat(new[] { "lista", "Events" }).ToArray()));
            Assert.Contains("Awaria", _app.Post("TimeRegistration/Event", fields.Concat(scraps).Concat(new[] { "addId", _t.Event.Id.ToString() }).ToArray()));
            // An event's Quantity is minutes: 15 gives a LaborEvent whose finish is 15 minutes
            // after its start.
            var events = new[] { "Events[0].Id", _t.Event.Id.ToString(), "Events[0].Name", "Awaria", "Events[0].Shortcut", "AW", "Events[0].Quantity", "15" };
            var summary = _app.Post("TimeRegistration/Register", fields.Concat(scraps).Concat(events).Concat(new[] { "submitBtn", "Zakończ" }).ToArray());

            Assert.Contains("Podsumowanie", summary);
            Assert.Contains("Przestoje", summary);
            // Scrap and event are saved under the work order labor of this worker's last labor.
            var work = Labor(worker).WorkOrderLaborId;
            var scrap = DbObject<ScrapLabor>.Where(s => s.WorkOrderLaborId == work).Load().Single();
            Assert.Equal(2m, scrap.ScrapQty);
            var stop = DbObject<LaborEvent>.Where(e => e.WorkOrderLaborId == work).Load().Single();
            Assert.Equal("AW", stop.Shortcut);
            Assert.Equal(TimeSpan.FromMinutes(15), stop.FinishDate - stop.StartDate);
        }

        [Fact]
        public void EmployeeWorkTimeOfACrewMemberIsSavedAsEntered()
        {
            var first = _t.Employee("Rafał", "Dąb");
            var second = _t.Employee("Zofia", "Buk");
            var crew = new[] { "EmployeeIds[0]", first.Id.ToString(), "EmployeeIds[1]", second.Id.ToString() };
            // Assembly is labour time only, so the page asks for minutes; id takes the crew as a
            // comma list.
            Assert.Contains("Czas w minutach", _app.Get($"TimeRegistration/Register?id={first.Id},{second.Id}&routingLineId={_t.Assembly.Id}&machineId={_t.Machine.Id}"));
            var fields = crew.Concat(new[] { "RoutingLineId", _t.Assembly.Id.ToString(), "MachineId", _t.Machine.Id.ToString(), "LaborTime", "60", "GoodQty", "1" }).ToArray();
            // The second employee's LaborTime is added separately below, so it can be 60 at first
            // and 45 later.
            var times = new[] { "EmployeesTime[0].EmployeeId", first.Id.ToString(), "EmployeesTime[0].LaborTime", "60", "EmployeesTime[1].EmployeeId", second.Id.ToString() };

            // A post with no submit button returns the page with its Employees list button.
            Assert.Contains("value=\"Employees\"", _app.Post("TimeRegistration/Register", fields));
            var list = _app.Post("TimeRegistration/Register", fields.Concat(times).Concat(new[] { "EmployeesTime[1].LaborTime", "60", "lista", "Employees" }).ToArray());
            Assert.Contains("Zofia Buk", list);
            // submitBtn set to an employee id opens that employee's own time.
            Assert.Contains("Czas pracownika", _app.Post("TimeRegistration/EmployeeTime", fields.Concat(times).Concat(new[] { "EmployeesTime[1].LaborTime", "60", "submitBtn", second.Id.ToString() }).ToArray()));
            // The second employee's time changed to 45; Zapisz keeps it on the list and Powrót
            // goes back to register.
            var entered = fields.Concat(times).Concat(new[] { "EmployeesTime[1].LaborTime", "45" }).ToArray();
            Assert.Contains("Zofia Buk", _app.Post("TimeRegistration/EmployeeTime", entered.Concat(new[] { "submitBtn", "Zapisz" }).ToArray()));
            Assert.Contains("Zakończ", _app.Post("TimeRegistration/EmployeeTime", entered.Concat(new[] { "submitBtn", "Powrót" }).ToArray()));
            var summary = _app.Post("TimeRegistration/Register", entered.Concat(new[] { "submitBtn", "Zakończ" }).ToArray());

            Assert.Contains("Zofia Buk czas: 45 min", summary);
            // The first keeps the crew's 60, the second the 45 entered.
            Assert.Equal(TimeSpan.FromMinutes(60), Labor(first).LaborTime);
            Assert.Equal(TimeSpan.FromMinutes(45), Labor(second).LaborTime);
        }

        [Fact]
        public void CheckedMistakesGiveTheirMessages()
        {
            Assert.Contains("Brak pracownika o Id=999999", _app.Post("TimeRegistration/AddEmployee", "CurrentEmployeeId", "999999"));
            Assert.Contains("Nie dodano pracowników", _app.Post("TimeRegistration/AddEmployee", "submitBtn", "Dalej"));
            var worker = _t.Employee("Ida", "Wilk");
            var id = worker.Id.ToString();
            // XX1 starts with neither the RL nor the PR prefix.
            Assert.Contains("Zły kod: XX1", _app.Post("TimeRegistration/SelectAction", "EmployeeIds[0]", id, "scanedCode", "XX1"));
            Assert.Contains("Zły kod: ", _app.Post("TimeRegistration/SelectAction", "EmployeeIds[0]", id, "ScanedCode", ""));
            // A known prefix, but no routing line has that id.
            Assert.Contains("Brak czynności: RL999999", _app.Post("TimeRegistration/SelectAction", "EmployeeIds[0]", id, "scanedCode", "RL999999"));
            // BomLineId 0 means no line was chosen.
            Assert.Contains("Nie wybrano pozycji", _app.Post("Task/Move?ScheduleId=" + _t.Schedule.Id, "ScheduleId", _t.Schedule.Id.ToString(), "BomLineId", "0", "submitBtn", "Allocate"));
            var labor = Start(worker);
            // more than the work order line plans (10) is denied by the process
            Assert.Contains("Nie można zarejestrować więcej niż zlecono", _app.Post("TimeRegistration/Register", "EmployeeIds[0]", id,
                "RoutingLineId", _t.RoutingLine.Id.ToString(), "MachineId", _t.Machine.Id.ToString(), "StartDate", labor.StartDate.ToString("yyyy-MM-dd HH:mm:ss"), "GoodQty", "50", "submitBtn", "Zakończ"));
            // The denied finish leaves the labor open.
            Assert.Null(DbObject<EmployeeLabor>.Get(labor.Id).FinishDate);
        }

        /// <summary>
        /// Counts non-overlapping ordinal occurrences: for "abab" and "ab", IndexOf finds 0, then
        /// 2, then nothing from 4, giving 2.
        /// </summary>
        private static int CountOf(string text, string part)
        {
            int count = 0, at = 0;
            while ((at = text.IndexOf(part, at, StringComparison.Ordinal)) >= 0)
            {
                count++;
                at += part.Length;
            }
            return count;
        }
    }
}
