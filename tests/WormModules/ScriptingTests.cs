/*
 * Checks ScriptExecuter: compiling C# source, calling a method from it, and reporting compiler
 * errors. It also checks that compiled assemblies are kept as Compilate rows keyed by name,
 * together with the source's hash code, so changed source replaces the stored build.
 */
using Worm;
using Worm.Scripting;
using Xunit;

namespace Tests.WormModules
{
    [Collection("Worm")]
    public sealed class ScriptingTests
    {
        private const string Script = "public class Calc { public int Add(int a, int b) { return a + b; } }";

        [Fact]
        public void CompileValidateAndRunMethod()
        {
            // Execute runs Add on the script's Calc class with the given arguments and returns its
            // value, 2 + 3 = 5, in Data.
            var executed = new ScriptExecuter(Script).Execute("Calc", "Add", new object[] { 2, 3 });
            Assert.True(executed.Succeed, executed.ToString());
            Assert.Equal(5, executed.Data);
            Assert.True(ScriptExecuter.Validate(Script).Succeed);

            var invalid = ScriptExecuter.Validate("public class Calc { public int Add() { return missing; } }");
            Assert.True(invalid.Fail);
            // The compiler's error code for an unknown name appears in the result text.
            Assert.Contains("CS0103", invalid.ToString());
            // Naming a method the class does not have gives a failed result.
            Assert.True(new ScriptExecuter(Script).Execute("Calc", "Sub").Fail);
        }

        [Fact]
        public void CompilateKeepsCompiledScriptByNameAndHash()
        {
            ModuleDatabase.Create("worm_test_mod_script", DbObject<Compilate>.Adapter);

            var result = new Result();
            var compiled = ScriptExecuter.GetCompilate("calc", Script, result);
            Assert.True(result.Succeed, result.ToString());
            var stored = Compilate.Get("calc");
            // The row keeps the source's GetHashCode value, which is what ties the stored bytes to
            // this exact source text.
            Assert.Equal(Script.GetHashCode(), stored.HashCode);
            Assert.NotEmpty(stored.Data);

            var loaded = ScriptExecuter.GetCompilate("calc", Script, result);
            Assert.NotSame(compiled, loaded);   // read back from the stored bytes
            var calc = System.Activator.CreateInstance(loaded.GetType("Calc"));
            Assert.Equal(7, calc.GetType().GetMethod("Add").Invoke(calc, new object[] { 3, 4 }));

            var changed = Script.Replace("a + b", "a * b");
            // Changed source has a different hash, so the row named calc is updated in place
            // rather than a second row added.
            Assert.True(ScriptExecuter.GetCompilate("calc", changed, result) != null && result.Succeed);
            Assert.Equal(changed.GetHashCode(), Compilate.Get("calc").HashCode);
            Assert.Equal(1, DbObject<Compilate>.All().Count());
        }
    }
}
