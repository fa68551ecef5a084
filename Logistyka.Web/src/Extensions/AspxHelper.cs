/*
 * Builds SelectListItem collections for MVC dropdowns from loaded entity tables (stores, document
 * definitions, relations, work centers, machines, feature definitions) and from enum values. Each
 * list marks as Selected the item whose id, name or shortcut matches the value passed in. Some
 * lists start with a shared blank item so the dropdown can show no choice. Attributes separately
 * turns an IFormField into the HTML attribute dictionary for its input. Every member is static and
 * independent, and none needs another to be called first.
 */
using Hydra.Enova;
using System;
using System.Linq;
using System.Web.Mvc;
using Logistyka.Web.Models;
using Logistyka.Web.ViewModel;
using Lorvirix.Manufacture.Location;
using Lorvirix.Manufacture.Business;
using Worm;
using Worm.Features;
using System.Collections.Generic;
using System.Linq.Expressions;
using Employee = Lorvirix.Manufacture.Business.Employee;

namespace Logistyka.Web.Extensions
{
    public static class AspxHelper
    {
        /// <summary>
        /// A single blank item that Stores, Machines and EmployeeFeatures put first; the same
        /// instance goes into each returned sequence, and nothing here marks it Selected.
        /// </summary>
        private static readonly SelectListItem[] emptyItem = new SelectListItem[] { new SelectListItem() };
        /// <summary>
        /// A null id equals no store's Id, so no item is Selected and the browser shows the blank
        /// first option.
        /// </summary>
        public static IEnumerable<SelectListItem> Stores(int? id)
        {
            return emptyItem.Concat(
                Store.All().Load()
                .Select(d => new SelectListItem { Text = d.Shortcut, Value = d.Id.ToString(), Selected = id == d.Id })
            );
        }

        public static IEnumerable<SelectListItem> DocumentDefs(int id, int character)
        {
            return DocumentDef.All()
                    .OrderBy(d => d.Shortcut)
                    .Load()
                    .Select(d => new SelectListItem
                    {
                        Text = d.Shortcut + " [" + d.Description + "]",
                        Value = d.Id.ToString(),
                        Selected = id == d.Id
                    });
        }
        /// <summary>
        /// Keeps definitions whose Type lies in the inclusive range min to max and whose Direction
        /// equals direction cast to LotDirection; for example min 1 and max 3 keep types 1, 2 and
        /// 3. Results are sorted by Shortcut, and the text shows the shortcut with the description
        /// in brackets.
        /// </summary>
        public static IEnumerable<SelectListItem> DocumentDefs(int id, int min, int max, int direction)
        {

            return DocumentDef.Where(d => d.Type >= min && d.Type <= max && d.Direction == (LotDirection)direction)
                  .OrderBy(d => d.Shortcut)
                  .Load()
                  .Select(d => new SelectListItem
                  {
                      Text = d.Shortcut + " [" + d.Description + "]",
                      Value = d.Id.ToString(),
                      Selected = id == d.Id
                  });
        }

        /// <summary>
        /// Finds the child relation rows for the given child definition, then switches to their
        /// RelationDef objects. Sorting by FromParentName happens after Load, in memory, while the
        /// visible text is the relation's Name. Selected compares id with the relation definition's
        /// id, not the child relation row's.
        /// </summary>
        public static IEnumerable<SelectListItem> DocumentRelationDefs(int id, int childId)
        {

            return ChildRelationDef.Where(d => d.ChildDefinitionId == childId)
                .Load()
                .Select(d => d.RelationDef)
                .OrderBy(d => d.FromParentName)
                .Select(d => new SelectListItem
                {
                    Text = d.Name,
                    Value = d.Id.ToString(),
                    Selected = id == d.Id
                });
        }

        /// <summary>
        /// Same source as DocumentDefs but unsorted, with only the shortcut as text.
        /// </summary>
        public static IEnumerable<SelectListItem> DocumentSeriesDefs(int id)
        {

            return DocumentDef.All()
                .Load()
                .Select(d => new SelectListItem
                {
                    Text = d.Shortcut,
                    Value = d.Id.ToString(),
                    Selected = id == d.Id
                });
        }

        /// <summary>
        /// Multi-select variant: each work center whose id appears in ids is Selected, so ids must
        /// not be null; an empty ids selects nothing.
        /// </summary>
        public static IEnumerable<SelectListItem> WorkCenters(IEnumerable<int> ids)
        {
            return WorkCenter.All().Load().Select(d => new SelectListItem
            {
                Text = d.Name + " (" + d.Shortcut + ")",
                Value = d.Id.ToString(),
                Selected = ids.Contains(d.Id)
            });
        }
        public static IEnumerable<SelectListItem> Machines(int? id)
        {
            var machines = Machine.All().Load();
            return emptyItem.Concat(machines.Select(d => new SelectListItem
            {
                Text = d.Name + " (" + d.Shortcut + ")",
                Value = d.Id.ToString(),
                Selected = id == d.Id
            }));
        }

        /// <summary>
        /// Lists every value of the enum; Value is the member name rather than its number, so a
        /// posted value binds back by name, and Text comes from GetDescription.
        /// </summary>
        public static IEnumerable<SelectListItem> StockTypes(Lorvirix.Manufacture.Location.StockIssueType stockType)
        {
            return Enum.GetValues(typeof(Lorvirix.Manufacture.Location.StockIssueType)).Cast<Lorvirix.Manufacture.Location.StockIssueType>()
                .Select(d => new SelectListItem
                {
                    Text = d.GetDescription(),
                    Value = d.ToString(),
                    Selected = stockType == d
                });
        }
        public static IEnumerable<SelectListItem> LocationTypes(LocationType type)
        {
            return Enum.GetValues(typeof(Lorvirix.Manufacture.Location.LocationType)).Cast<Lorvirix.Manufacture.Location.LocationType>()
                .Select(d => new SelectListItem
                {
                    Text = d.GetDescription(),
                    Value = d.ToString(),
                    Selected = type == d
                });
        }
        /// <summary>
        /// Text and value are both the feature shortcut, and selection is an exact, case-sensitive
        /// string match against current.
        /// </summary>
        public static IEnumerable<SelectListItem> RefFeatures(string current, string typeName, string refType)
        {
            return EnovaFeatureDef.Where(ef => ef.ObjectTypeName == typeName && ef.ReferenceTypeName == refType)
                .Load()
                .Select(fd => new SelectListItem { Text = fd.Shortcut, Value = fd.Shortcut, Selected = fd.Shortcut == current });
        }
        public static Dictionary<string, object> Attributes(IFormField field, bool withFocus = true)
        {
            // Every input gets type text and an id equal to field.Name, which focusNext reuses
            // when withFocus is true.
            var attributes = new Dictionary<string, object> { { "type", "text" }, { "id", field.Name } };
            if (withFocus)
            {
                attributes.Add("focusNext", field.Name);
            }

            if (!string.IsNullOrEmpty(field.Prefix))
            {
                attributes.Add("prefix", field.Prefix);
            }
            if (field.SelfSubmit)
            {
                attributes.Add("submitWith", "self");
            }

            // An explicit HtmlClass wins over any class derived from the field type.
            if (!string.IsNullOrEmpty(field.HtmlClass))
            {
                attributes.Add("class", field.HtmlClass);
            }
            else
            {
                // Strings get the lot-number class, nullable DateTime gets no class at this point,
                // and any other type gets the numeric class.
                if (field.Type == typeof(string))
                {
                    attributes.Add("class", "input-text lotNumber hidden");
                }
                else if (field.Type != typeof(DateTime?))
                {
                    attributes.Add("class", "numeric hidden");
                }
                // The indexer adds or replaces, so read-only or keyboard-disabled fields end with
                // just hidden even when no class was set before; an int field with IsReadOnly goes
                // from numeric hidden to hidden.
                if (field.IsReadOnly || field.IsKeyboardDisabled)
                {
                    attributes["class"] = "hidden";
                }
            }
            return attributes;
        }

        /// <summary>
        /// Feature definitions for Employee that have a dictionary (DictionaryId above zero), after
        /// the blank item; only Text is set, so Value stays null.
        /// </summary>
        public static IEnumerable<SelectListItem> EmployeeFeatures
        {
            get
            {
                return emptyItem.Concat(FeatureDef.Where(fd => fd.ObjectType == typeof(Employee) && fd.DictionaryId > 0).AsEnumerable()
                      .Select(fd => new SelectListItem
                      {
                          Text = fd.Shortcut
                      }));
            }
        }

    }
}
