/*
 * Checks how DocumentId and RequirementIdCounter keep their values in a document's
 * DocumentProperties.
 */
using System;
using BrataTo.Common.Utils;
using Microsoft.Office.Core;
using Xunit;

namespace BrataTo.Tests.Common
{
    public class DocumentPropertiesTests
    {
        [Fact]
        public void DocumentIdIsMadeOnceAndKeptInTheProperties()
        {
            var properties = new DocumentProperties();
            Assert.Null(DocumentId.Get(properties));

            var id = DocumentId.GetOrMake(properties);
            Assert.True(Guid.TryParse(id, out _));
            // A second GetOrMake returns the stored id rather than making a new one.
            Assert.Equal(id, DocumentId.GetOrMake(properties));
            Assert.Equal(id, DocumentId.Get(properties));

            DocumentId.CleanDocIdData(properties);
            Assert.Null(DocumentId.Get(properties));
            // After cleaning, GetOrMake makes a different id.
            Assert.NotEqual(id, DocumentId.GetOrMake(properties));
        }

        [Fact]
        public void RequirementIdCounterHandsOutNumbersFromOne()
        {
            var properties = new DocumentProperties();
            // GetNext throws until GetOrMake has created the counter.
            Assert.Throws<InvalidOperationException>(() => RequirementIdCounter.GetNext(properties));

            // A new counter reports 1, and the first GetNext still hands out 1.
            Assert.Equal(1, RequirementIdCounter.GetOrMake(properties));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { RequirementIdCounter.GetNext(properties), RequirementIdCounter.GetNext(properties), RequirementIdCounter.GetNext(properties) });
            // After three numbers have been handed out, GetOrMake reports 4.
            Assert.Equal(4, RequirementIdCounter.GetOrMake(properties));

            RequirementIdCounter.Reset(properties);
            // Reset keeps the counter but restarts it at 1; CleanReqIdCounterData removes it, so
            // GetNext throws again.
            Assert.Equal(1, RequirementIdCounter.GetNext(properties));
            RequirementIdCounter.CleanReqIdCounterData(properties);
            Assert.Throws<InvalidOperationException>(() => RequirementIdCounter.GetNext(properties));
        }
    }
}
