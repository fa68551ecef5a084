/*
 * Drives the developer form-test pages of a started web app with HTTP GETs and POSTs and checks
 * fragments of the returned HTML. A single test walks the pages in turn: the main form, the
 * growing list, the table and select, and the sub-list with its item-input page. Each section
 * first checks what a GET renders, then posts name/value pairs and checks that the values come
 * back in the next page. The Worm collection keeps this test from running in parallel with the
 * other test classes in that xUnit collection.
 */
using Xunit;

namespace Tests.Web
{
    /// <summary>
    /// The developer form-test pages (FormTestController) through the shared Register view: each
    /// renders its field types, and its post binds back into TestModel.
    /// </summary>
    [Collection("Worm")]
    public sealed class FormTestTests
    {
        [Fact]
        public void FormTestPagesRenderEachFieldTypeAndTheirPostsBindBack()
        {
            // The using block disposes the app even when an assertion throws partway through the
            // walk.
            using (var app = new WebApp("web_form", 5201))
            {
                // text read-only (posted hidden), number, number with its button, dates, a list of objects
                var index = app.Get("FormTest");
                // The read-only String field appears twice: once as visible text and once as a
                // hidden input, so its value is posted back with the form.
                Assert.Contains("<span class=\"value\" id=\"String\">Test</span>", index);
                Assert.Contains("<input type=\"hidden\" name=\"String\" value=\"Test\" />", index);
                // Integer is rendered as a plain text input carrying its initial value 1010.
                Assert.Contains("name=\"Integer\" type=\"text\" value=\"1010\"", index);
                Assert.Contains("<button type=\"submit\" name=\"submitBtn\" value=\"Test\">Test</button>", index);
                Assert.Contains("<input type=\"hidden\" name=\"InnerList[1].Desc\" value=\"desc2\" />", index);
                Assert.Contains("<button type=\"submit\" name=\"submitBtn\" value=\"Dalej\" class=\"next\">Dalej</button>", index);
                // Post takes alternating name and value arguments; here each field type gets a new
                // value to check that it binds.
                index = app.Post("FormTest", "String", "abc", "Integer", "5", "DateTime", "2026-01-02", "InnerList[0].Id", "9", "InnerList[0].Desc", "x", "submitBtn", "Test");
                // The posted date comes back in the same yyyy-MM-dd form it was sent in, inside
                // the date-class text input.
                Assert.Contains("class=\"date\" focusNext=\"DateTime\" id=\"DateTime\" name=\"DateTime\" type=\"text\" value=\"2026-01-02\"", index);
                Assert.Contains("<input type=\"hidden\" name=\"String\" value=\"abc\" />", index);
                // The list element posted at index 0 replaces the initial desc value and is kept
                // in its hidden field.
                Assert.Contains("<input type=\"hidden\" name=\"InnerList[0].Desc\" value=\"x\" />", index);

                // a read-only list kept in hidden fields grows by each post
                Assert.Contains("name=\"Integer\" type=\"text\" value=\"0\"", app.Get("FormTest/Add"));
                // List[0]=7 is the value already kept in hidden fields and Integer=5 is the new
                // one, so the result lists "7, 5".
                var added = app.Post("FormTest/Add", "Integer", "5", "List[0]", "7");
                Assert.Contains("<span class=\"value\">7, 5</span>", added);
                // The new value is appended at the next index, 1, so a later post carries both
                // values.
                Assert.Contains("<input type=\"hidden\" name=\"List[1]\" value=\"5\" />", added);

                // a table and a select of the available values; the action shows the posted value
                var table = app.Get("FormTest/Table");
                // On the table page the radio button for the current Integer value 1 is rendered
                // checked.
                Assert.Contains("<input type=\"radio\" name=\"Integer\" value=\"1\" checked", table);
                Assert.Contains("Cztery", table);
                // The action answers with the posted value as a list item, showing that the radio
                // choice bound to Integer.
                Assert.Contains("<li>3</li>", app.Post("FormTest/Table", "Integer", "3"));
                Assert.Contains("<option value=\"2\" >Dwa</option>", app.Get("FormTest/Select"));
                Assert.Contains("<li>4</li>", app.Post("FormTest/Select", "Integer", "4"));

                // a sub-list: a scanned item opens the item list, its quantity is entered, then saved back
                Assert.Contains("<button type=\"submit\" name=\"lista\" value=\"SubList\">Lista</button>", app.Get("FormTest/SubList"));
                // Posting a scanned inner id redirects. LastUri holds the address after the
                // redirect, not the one posted to.
                var items = app.Post("FormTest/SubList", "Integer", "5", "CurrentInnerId", "2");
                Assert.EndsWith("/FormTest/ItemInput", app.LastUri.AbsolutePath);
                Assert.Contains("<input type=\"text\" class=\"numeric\" name=\"SubList[0].Quantity\" />", items);
                Assert.Contains("<button type=\"submit\" name=\"removeId\" value=\"2\">Usuń</button>", items);
                // Only item 2 is in the sub-list at this point, and the page offers no addId
                // checkbox yet.
                Assert.DoesNotContain("name=\"addId\"", items);
                items = app.Post("FormTest/ItemInput", "SubList[0].Id", "2", "SubList[0].Name", "v2", "SubList[0].Um", "szt", "SubList[0].Quantity", "3");
                Assert.Contains("<input type=\"checkbox\" name=\"addId\" value=\"1\"", items);
                // Checking addId=1 appends item 1 after the existing entry, at index 1.
                items = app.Post("FormTest/ItemInput", "SubList[0].Id", "2", "SubList[0].Name", "v2", "SubList[0].Um", "szt", "SubList[0].Quantity", "3", "addId", "1");
                Assert.Contains("name=\"SubList[1].Id\" value=\"1\"", items);
                // Removing id 2 drops the first entry and renumbers the remaining item 1 to index
                // 0, so no SubList[1] field is left.
                items = app.Post("FormTest/ItemInput", "SubList[0].Id", "2", "SubList[0].Name", "v2", "SubList[1].Id", "1", "SubList[1].Name", "v1", "removeId", "2");
                Assert.Contains("name=\"SubList[0].Id\" value=\"1\"", items);
                Assert.DoesNotContain("SubList[1]", items);
                // Zapisz saves the sub-list and redirects back to the SubList page. That page
                // shows the entry as name, quantity and unit, and keeps the quantity in a hidden
                // field.
                var saved = app.Post("FormTest/ItemInput", "SubList[0].Id", "2", "SubList[0].Name", "v2", "SubList[0].Um", "szt", "SubList[0].Quantity", "3", "submitBtn", "Zapisz");
                Assert.EndsWith("/FormTest/SubList", app.LastUri.AbsolutePath);
                Assert.Contains("<span class=\"value\">v2 3 szt</span>", saved);
                Assert.Contains("<input type=\"hidden\" name=\"SubList[0].Quantity\" value=\"3\" />", saved);
            }
        }
    }
}
