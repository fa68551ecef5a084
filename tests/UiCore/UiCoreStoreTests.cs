/*
 * Tests the stored UI parts of Worm.Ui.Core on MariaDB. Views are saved through
 * DatabaseTemplateProvider and read back from UserView, and a restored view becomes a navigation
 * item in a group. C# handlers stored as ObjectEvents run on a Lot's insert, update and delete,
 * and an ActionScript source is run by class and method name. Each test makes its own database and
 * tables. Compiled code reports back through the static TriggerLog list, which the trigger test
 * clears before use.
 */
using System.Collections.Generic;
using System.Linq;
using Tests.Worm;
using Worm;
using Worm.Scripting;
using Worm.Ui.Core;
using Worm.Ui.Core.Events;
using Xunit;

namespace Tests.UiCore
{
    /// <summary>
    /// Public and static so that the trigger source, compiled with a using of Tests.UiCore, can
    /// write to it.
    /// </summary>
    public static class TriggerLog
    {
        public static readonly List<string> Entries = new List<string>();
    }

    [Collection("Worm")]
    public sealed class UiCoreStoreTests
    {
        [Fact]
        public void TemplateStoreSavesAndRestoresViewsAndMenu()
        {
            // Points the factory at the new database before the template module's tables are
            // created there.
            Factory.ChangeProvider(WormFixture.CreateDatabase("worm_test_uicore_templates"));
            foreach (var adapter in new TemplateModule().RegisteredAdapters)
                Assert.True(adapter.CreateTable().Succeed, adapter.TableName);
            UserView.ClearCache();

            var list = new UiContainer {ContainerType = UiContainerType.List, Name = "LOT_LIST", Text = "Partie", ObjectName = nameof(Lot)};
            var grid = new UiDataGrid();
            grid.Columns.Add(new Column {Binding = "Shortcut", Text = "Partia", Width = 90});
            list.Items.Add(grid);
            list.Filters.Add(new UiFilter {Binding = "Quantity", Text = "Ilość", Expression = "GreaterThan(5)", Type = UiFilterType.Field});
            list.Items.Add(new UiTextBox("Shortcut", "Partia", 1, 0));
            var provider = new DatabaseTemplateProvider();
            // The view is stored under its Name LOT_LIST; the stored row's Name is the container's
            // ObjectName, Lot, and its type is View.
            Assert.True(provider.SaveView(list).Succeed);

            var stored = UserView.LoadAll("LOT_LIST").Single();
            Assert.Equal(nameof(Lot), stored.Name);
            Assert.Equal(TemplateViewType.View, stored.ViewType);
            // Container rebuilds the view from the stored content; LoadResult tells whether that
            // worked.
            var restored = stored.Container;
            Assert.True(restored.LoadResult.Succeed, restored.LoadResult.ToString());
            Assert.Equal("Partie", restored.Text);
            Assert.Equal("Partia", restored.Items.OfType<UiDataGrid>().Single().Columns.Single().Text);
            Assert.Equal("GreaterThan(5)", restored.Filters.Single().Expression);
            Assert.Equal(UiFilterType.Field, restored.Filters.Single().Type);
            Assert.Equal("Shortcut", restored.Items.OfType<UiTextBox>().Single().Binding);

            // saving again updates the same view; a user's own view is another row
            list.Text = "Partie produkcji";
            Assert.True(provider.SaveView(list).Succeed);
            Assert.Equal("Partie produkcji", UserView.LoadAll("LOT_LIST").Single().Container.Text);
            // User 5's view of the same name is a new row, so LoadAll then returns two rows.
            var own = UserView.GetOrCreate(5, null, "LOT_LIST", nameof(Lot));
            Assert.True(own.IsNew);
            own.Content = TemplateProvider.SerializeContainer(list);
            Assert.True(own.Save().Succeed);
            Assert.Equal(2, UserView.LoadAll("LOT_LIST").Count());
            // Two rows for the same object still give the single template name Lot.
            Assert.Equal(new[] {nameof(Lot)}, provider.TemplateNames);

            // Create stores the item at once under the group Produkcja, which GetOrCreate then
            // finds already stored; the item's name is the restored container's Text, Partie.
            var item = NavigationItem.Create(restored, "Produkcja");
            Assert.False(item.IsNew);
            var group = NavigationGroup.GetOrCreate("Produkcja");
            Assert.False(group.IsNew);
            Assert.Equal(new[] {"Partie"}, NavigationItem.LoadAll(group.Id).Select(i => i.Name));
            Assert.Equal("Produkcja", item.Group.Name);
        }

        [Fact]
        public void ObjectEventsRunStoredTriggerOnInsertUpdateDelete()
        {
            WormFixture.CreateDatabase("worm_test_uicore_events");
            foreach (var adapter in new TableAdapter[] {DbObject<Lot>.Adapter, DbObject<ObjectEvents>.Adapter, DbObject<Compilate>.Adapter})
                Assert.True(adapter.CreateTable().Succeed, adapter.TableName);
            // The usings of Lot's action events plus this namespace let the source see Lot and
            // TriggerLog; the source overrides the insert, update and deleting handlers.
            var trigger = new ObjectEvents
            {
                Product = "Tests", Type = typeof(Lot).FullName,
                Usings = new DbObjectActionEvents(DbObject<Lot>.Adapter).Usings + "\r\nusing Tests.UiCore;",
                Source = "public override void OnObjectInserted(object sender, ObjectChangedEventArgs args) { TriggerLog.Entries.Add(\"ins \" + ((Lot) args.DbObject).Shortcut); }\r\n" +
                         "public override void OnObjectUpdated(object sender, ObjectChangedEventArgs args) { TriggerLog.Entries.Add(\"upd \" + ((Lot) args.DbObject).Shortcut); }\r\n" +
                         "public override void OnObjectDeleting(object sender, ObjectChangingEventArgs args) { TriggerLog.Entries.Add(\"del\"); }"
            };
            var saved = trigger.Save();
            Assert.True(saved.Succeed, saved.ToString());
            // Cleared after the save and before the handlers are set up, so only this test's Lot
            // calls appear.
            TriggerLog.Entries.Clear();
            // Sets up the stored handlers; it must come after the trigger is saved and before any
            // Lot is saved.
            var init = ObjectEvents.InitObjectEvents();
            Assert.True(init.Succeed, init.ToString());

            var lot = new Lot {Shortcut = "EV-1", Quantity = 1};
            Assert.True(lot.Save().Succeed);
            lot.Quantity = 2;
            Assert.True(lot.Save().Succeed);
            Assert.True(lot.Delete().Succeed);
            // One entry per call, in the order insert, update, delete.
            Assert.Equal(new[] {"ins EV-1", "upd EV-1", "del"}, TriggerLog.Entries);
            // Removes the handlers from Lot's adapter once the test has checked its entries.
            ObjectEvents.DeinitDbObjectEvent(DbObject<Lot>.Adapter);
        }

        [Fact]
        public void ActionScriptRunsNamedMethod()
        {
            WormFixture.CreateDatabase("worm_test_uicore_actions");
            foreach (var adapter in new TableAdapter[] {DbObject<ActionScript>.Adapter, DbObject<Compilate>.Adapter})
                Assert.True(adapter.CreateTable().Succeed, adapter.TableName);
            var script = new ActionScript
            {
                Product = "Tests", Name = "Podwoj",
                Source = "namespace Akcje { public class Liczby { public decimal Podwoj(decimal a, string b) { return a * 2 + b.Length; } } }"
            };
            Assert.True(script.Save().Succeed);
            // A second script with the same Product and Name is refused.
            Assert.True(new ActionScript {Product = "Tests", Name = "Podwoj", Source = "x"}.Save().Fail);

            // Calls Akcje.Liczby.Podwoj(4, "abc"), which returns 4 * 2 plus the length 3 of "abc",
            // that is 11.
            var executed = ActionScript.Get("Tests", "Podwoj").UiScript.Executer.Execute("Akcje.Liczby", "Podwoj", new object[] {4m, "abc"});
            Assert.True(executed.Succeed, executed.ToString());
            Assert.Equal(11m, executed.Data);
            // A script is found only under its own Product, so another product gives null.
            Assert.Null(ActionScript.Get("Inny", "Podwoj"));
        }
    }
}
