/*
 * Each test opens a new SQLite file in the temp folder, named with a new GUID. Dispose deletes it
 * after the test, so tables and ids always start empty.
 */
using System;
using System.IO;
using System.Linq;
using RENNETEC;
using Xunit;

namespace DataCollection.Tests
{
    public class JPDbSqliteTests : IDisposable
    {
        private readonly string mFile = Path.Combine(Path.GetTempPath(), "jpdb_" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            File.Delete(mFile);
        }

        [Fact]
        public void ProductsAreStoredQueriedAndUpdated()
        {
            var db = new JPDbSqlite(mFile);
            db.Open();
            db.CreateTableForClass(typeof(Product));
            var time = new DateTime(2026, 12, 10, 8, 30, 0);
            db.InsertNewObject(new Product { Code = "A001", Status = 1, Site = "S1", CreatedTime = time });
            long id2 = db.InsertNewObject(new Product { Code = "B002", Status = 2, Site = "S2", CreatedTime = time });
            // InsertNewObject returns the new row's id, which is 2 for the second row of a new
            // table.
            Assert.Equal(2, id2);
            Assert.Equal(2, db.QueryCount(typeof(Product)));

            var found = db.QueryByCode<Product>("A001");
            var p = Assert.IsType<Product>(Assert.Single(found));
            Assert.Equal(1, p.Status);
            Assert.Equal("S1", p.Site);
            Assert.Equal(time, p.CreatedTime);

            // The row is picked by the code "A001". The quote in "S'9" must come back unchanged,
            // and B002 must keep status 2.
            db.UpdateObject(new Product { Code = "A001", Status = 5, Site = "S'9", CreatedTime = time }, "A001");
            p = (Product)Assert.Single(db.QueryByCode<Product>("A001"));
            Assert.Equal(5, p.Status);
            Assert.Equal("S'9", p.Site);
            Assert.Equal(2, ((Product)Assert.Single(db.QueryByCode<Product>("B002"))).Status);
        }

        [Fact]
        public void TablesAreCheckedListedQueriedAndDropped()
        {
            var db = new JPDbSqlite(mFile);
            db.Open();
            Assert.False(db.IsTableExist(typeof(Product)));
            db.CreateTableForClass(typeof(Product));
            Assert.True(db.IsTableExist(typeof(Product)));
            // An empty table gives 0 as its largest id.
            Assert.Equal(0, db.QueryMaxId(typeof(Product)));
            db.InsertNewObject(new Product { Code = "A" });
            db.InsertNewObject(new Product { Code = "B" });
            db.InsertNewObject(new Product { Code = "A" });
            Assert.Equal(3, db.QueryMaxId(typeof(Product)));
            // The distinct codes come back in no stated order, so they are sorted before the
            // comparison. "A" appears once although it was inserted twice.
            Assert.Equal(new[] { "A", "B" }, db.QueryAllMainCode(typeof(Product)).OrderBy(c => c));
            // An empty code returns every row, while a code with no match returns null instead of
            // an empty array.
            Assert.Equal(3, db.QueryByCode<Product>("").Length);
            Assert.Equal(2, db.QueryByCode<Product>("A").Length);
            Assert.Null(db.QueryByCode<Product>("none"));
            db.DropTableForClass(typeof(Product));
            Assert.False(db.IsTableExist(typeof(Product)));
            // Assert.Throws wants exactly Exception, not a subclass, for a type such as int.
            Assert.Throws<Exception>(() => db.CreateTableForClass(typeof(int)));
            Assert.Throws<Exception>(() => db.DropTableForClass(typeof(int)));
        }
    }
}
