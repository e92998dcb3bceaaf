/*
 * Checks that lists and string hashtables survive a round trip through component custom
 * properties. The test creates three properties, loads them back, overwrites them with Save and
 * loads again, then removes one. One error flag is passed by ref to every Load and is checked at
 * each stage.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Xunit;
using CustomProperty = DalnoLin.SSIS.Utility.CustomProperty;
using CPEx = DalnoLin.SSIS.Utility.CustomProperty.CPEx;

namespace DalnoLin.SSIS.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ListsAndStringHashtablesAreStoredInCustomProperties()
        {
            ComponentMetaData100 md = new ComponentMetaData100 { Name = "Dimension Merge SCD" };
            CustomProperty.Create(md, "Names", new List<string> { "a", "b c" }, "names", CPEx.DenyExpressions);
            CustomProperty.Create(md, "Ids", new List<int> { 3, 1, 2 }, "ids", CPEx.DenyExpressions);
            SSISUtility.StringHashtable defaults = new SSISUtility.StringHashtable();
            defaults.Add("Unchanged", "User::Unchanged");
            CustomProperty.Create(md, "Counters", defaults, "counters", CPEx.DenyExpressions);

            // The flag is never reset, so it must still be false after all six Loads that follow
            // on properties that exist.
            bool error = false;
            Assert.Equal(new List<string> { "a", "b c" }, CustomProperty.Load(md, "Names", new List<string>(), ref error));
            Assert.Equal(new List<int> { 3, 1, 2 }, CustomProperty.Load(md, "Ids", new List<int>(), ref error));
            Assert.Equal("User::Unchanged", CustomProperty.Load(md, "Counters", new SSISUtility.StringHashtable(), ref error)["Unchanged"]);
            Assert.False(error);

            CustomProperty.Save(md, "Names", new List<string>(), false);
            CustomProperty.Save(md, "Ids", new List<int> { 9 }, false);
            SSISUtility.StringHashtable counters = new SSISUtility.StringHashtable();
            counters.Add("New", "User::New");
            counters.Add("Deleted", "User::Deleted");
            CustomProperty.Save(md, "Counters", counters, false);
            // Saving an empty list must load back as empty, not fall back to the supplied default.
            Assert.Empty(CustomProperty.Load(md, "Names", new List<string> { "default" }, ref error));
            Assert.Equal(new List<int> { 9 }, CustomProperty.Load(md, "Ids", new List<int>(), ref error));
            SSISUtility.StringHashtable read = CustomProperty.Load(md, "Counters", new SSISUtility.StringHashtable(), ref error);
            // Save replaces the stored hashtable: the old "Unchanged" entry is gone, leaving only
            // the two new keys.
            Assert.Equal(2, read.Count);
            Assert.Equal("User::Deleted", read["Deleted"]);
            Assert.False(error);

            CustomProperty.Remove(md, "Ids");
            // Once the property is removed, Load returns the supplied default and sets the error
            // flag.
            Assert.Equal(new List<int> { 1 }, CustomProperty.Load(md, "Ids", new List<int> { 1 }, ref error));
            Assert.True(error);
            // Three properties were created and one removed, leaving two.
            Assert.Equal(2, md.CustomPropertyCollection.Count);
        }
    }
}
