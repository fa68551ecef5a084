/*
 * Declares a marker attribute that carries no data of its own.
 */
using System;

namespace Logistyka.Web {
    public class NoSubMenuAttribute : Attribute {
    }
}
