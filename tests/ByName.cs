using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("Tests.ByName", "Tests")]
[assembly: TestCaseOrderer("Tests.ByName", "Tests")]

namespace Tests
{
    // The collections, and the tests in each, run in the order of their names on every machine: xUnit's own order of the
    // collections changes from run to run, and the tests in this process share the engine's statics.
    public sealed class ByName : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        }

        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.TestClass.Class.Name + "." + t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
