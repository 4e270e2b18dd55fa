using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace DinosaurVocabularySlaughter.Tests
{
    /// <summary>
    /// Runs the jobs' tests first, in their order (the first one sees the game start), then the other classes.
    /// </summary>
    public sealed class JobsFirst : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Collections whose name ends in ".Jobs" come first; the rest follow in ordinal name
            // order, so the run order does not depend on the culture or on discovery order.
            return testCollections.OrderBy(collection => collection.DisplayName.EndsWith(".Jobs") ? 0 : 1)
                .ThenBy(collection => collection.DisplayName, StringComparer.Ordinal);
        }

        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Within a class, tests run in ordinal order of method name.
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
