// Stand-in for the upsert of FlexLabs.EntityFrameworkCore.Upsert, which no registry here serves.
// Only what BaseLib calls: DbSet<T>.UpsertRange(list), WhenMatched((row, inserted) => new T { ... }) and Run().
// Run does a real INSERT ... ON DUPLICATE KEY UPDATE on MySQL/MariaDB, built from the EF model.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Microsoft.EntityFrameworkCore
{
    public static class UpsertExtensions
    {
        public static UpsertCommandBuilder<T> UpsertRange<T>(this DbSet<T> dbSet, IEnumerable<T> entities) where T : class
        {
            return new UpsertCommandBuilder<T>(dbSet.GetService<ICurrentDbContext>().Context, dbSet.EntityType, entities);
        }
    }

    public class UpsertCommandBuilder<T> where T : class
    {
        private readonly DbContext context_;
        private readonly IEntityType entityType_;
        private readonly List<T> entities_;
        private List<string> matchedColumns_;

        internal UpsertCommandBuilder(DbContext context, IEntityType entityType, IEnumerable<T> entities)
        {
            context_ = context;
            entityType_ = entityType;
            entities_ = entities.ToList();
        }

        /// <summary>Columns updated from the inserted row when the key exists: those the initializer names.</summary>
        public UpsertCommandBuilder<T> WhenMatched(Expression<Func<T, T, T>> updater)
        {
            // Unlike the library, which evaluates each assignment of the initializer as an UPDATE
            // expression, this stub only reads the member name on the right of each binding and
            // writes that column as VALUES(column). So X = row.X still takes the inserted value,
            // and any right-hand side that is not a plain member access, such as row.Count + 1,
            // throws InvalidCastException here.
            matchedColumns_ = ((MemberInitExpression)updater.Body).Bindings
                .Select(binding => entityType_.FindProperty(((MemberExpression)((MemberAssignment)binding).Expression).Member.Name).GetColumnName())
                .ToList();
            return this;
        }

        /// <summary>Executes the upsert, returns the affected-row count.</summary>
        public int Run()
        {
            if (entities_.Count == 0)
            {
                return 0;
            }
            List<IProperty> properties = entityType_.GetProperties().ToList();
            List<string> columns = properties.Select(p => p.GetColumnName()).ToList();
            var keyColumns = entityType_.FindPrimaryKey().Properties.Select(p => p.GetColumnName()).ToHashSet();
            List<string> updateColumns = matchedColumns_ ?? columns.Where(c => !keyColumns.Contains(c)).ToList();

            var sql = new StringBuilder();
            sql.Append("INSERT INTO `").Append(entityType_.GetTableName()).Append("` (")
               .Append(string.Join(", ", columns.Select(c => "`" + c + "`"))).Append(") VALUES ");
            var parameters = new List<DbParameter>();
            using (DbCommand command = context_.Database.GetDbConnection().CreateCommand())
            {
                for (int row = 0; row < entities_.Count; row++)
                {
                    sql.Append(row == 0 ? "(" : ", (");
                    for (int col = 0; col < properties.Count; col++)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + parameters.Count;
                        parameter.Value = properties[col].PropertyInfo.GetValue(entities_[row]) ?? DBNull.Value;
                        parameters.Add(parameter);
                        sql.Append(col == 0 ? "" : ", ").Append(parameter.ParameterName);
                    }
                    sql.Append(')');
                }
            }
            sql.Append(" ON DUPLICATE KEY UPDATE ")
               .Append(string.Join(", ", updateColumns.Select(c => "`" + c + "` = VALUES(`" + c + "`)")));
            return context_.Database.ExecuteSqlRaw(sql.ToString(), parameters);
        }
    }
}
