/*
 * Bit flags selecting enabled modules. Each member is a distinct power of two from 0x01 to
 * 0x40000, so any set combines with | and tests per bit. Description holds the Polish caption, and
 * NoSubMenu is attached to Valsaza, Checkout, Cutting, Task, Scrap and DigitalPrint.
 */
using System;
using System.ComponentModel;

namespace Logistyka.Web
{
    [Flags]
    public enum Modules
    {
        None = 0,

        /// <summary>
        /// Empty is an alias of None (0). HasFlag(None) is true for every value, so test for no
        /// modules by equality.
        /// </summary>
        Empty = None,

        [Description("Produkty")] Issue = 0x01,

        [Description("Lokalizacje")] Location = 0x02,

        [Description("Rejestracja czasu pracy")]
        Rcp = 0x04,

        [Description("Robocizna")] Labor = 0x08,

        [Description("Dokumenty")] Document = 0x10,

        [Description("Paczki")] Package = 0x20,

        [Description("Rozliczenie stołu")] [NoSubMenu]
        Valsaza = 0x40,

        [Description("Punkt kontrolny")] [NoSubMenu]
        Checkout = 0x80,

        [Description("Ustawienia")] Settings = 0x100,

        [Description("Montaż")] Montage = 0x200,

        [Description("Linia Priroren")] Priroren = 0x400,

        [Description("Stojaki")] Stand = 0x800,

        [Description("Awarie maszyn")] MachineCrash = 0x1000,

        [Description("Nastawy")] SubIssue = 0x2000,

        [Description("Rozkrój")] [NoSubMenu] Cutting = 0x4000,

        [Description("Lista procesów")] [NoSubMenu] Task = 0x8000,

        [Description("Zwrot odp. użytkowego")] [NoSubMenu]
        Scrap = 0x10000,

        [Description("Digital Print")] [NoSubMenu]
        DigitalPrint = 0x20000,

        [Description("Zestawy")] SetIssue = 0x40000
    }
}
