/*
 * Entity Framework context with one set of T over a connection the caller supplies; passing false
 * leaves disposing that connection to the caller.
 */
using System.Data.Entity;
using System.Data.Common;

namespace Welrotix.Foundation.Data.EntityFramework
{
    public class DbContext<T> : System.Data.Entity.DbContext where T : class
    {
        public DbContext(DbConnection connection)
            : base(connection, false) { }

        public DbSet<T> Entities { get; set; }
    }
}
