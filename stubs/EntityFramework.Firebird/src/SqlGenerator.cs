// Stands in for the EntityFramework.Firebird package's SQL generation: turns the command trees
// Entity Framework hands the provider (queries, inserts, updates, deletes, stored procedure calls)
// into Firebird 3 SQL on an FbCommand. Covers the tree shapes the Welrotix code produces.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;

namespace EntityFramework.Firebird
{
    internal class SqlGenerator
    {
        /// <summary>
        /// One SELECT under construction. Columns null means all columns of the source named Alias.
        /// </summary>
        class Select
        {
            public string Columns, From, Where, OrderBy, First, Alias;
        }

        readonly FbCommand command = new FbCommand();
        // Maps a tree's variable names to the SQL alias that carries their columns.
        readonly Dictionary<string, string> aliases = new Dictionary<string, string>();
        // Inside INSERT/UPDATE/DELETE columns stay unqualified and constants become parameters.
        bool dml;
        int aliasCount;

        public static FbCommand CreateCommand(DbCommandTree commandTree)
        {
            var generator = new SqlGenerator();
            var command = generator.command;
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new FbParameter { ParameterName = parameter.Key });
            }
            command.CommandText = generator.generate(commandTree);
            return command;
        }

        string generate(DbCommandTree commandTree)
        {
            switch (commandTree)
            {
                case DbQueryCommandTree query:
                    return render(build(query.Query, newAlias()));
                case DbInsertCommandTree insert:
                    dml = true;
                    var columns = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + table(insert.Target)
                        + " (" + string.Join(", ", columns.Select(c => expression(c.Property))) + ") VALUES ("
                        + string.Join(", ", columns.Select(c => expression(c.Value))) + ")"
                        + returning(insert.Returning);
                case DbUpdateCommandTree update:
                    dml = true;
                    return "UPDATE " + table(update.Target) + " SET "
                        + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => expression(c.Property) + " = " + expression(c.Value)))
                        + " WHERE " + expression(update.Predicate) + returning(update.Returning);
                case DbDeleteCommandTree delete:
                    dml = true;
                    return "DELETE FROM " + table(delete.Target) + " WHERE " + expression(delete.Predicate);
                case DbFunctionCommandTree function:
                    // Stored procedures of MapToStoredProcedures: inputs by position, in the
                    // order of the function's parameters; outputs come back as one row.
                    return "EXECUTE PROCEDURE " + quote(function.EdmFunction.StoreFunctionNameAttribute ?? function.EdmFunction.Name)
                        + "(" + string.Join(", ", function.EdmFunction.Parameters.Select(p => "@" + p.Name)) + ")";
            }
            throw new NotSupportedException(commandTree.CommandTreeKind.ToString());
        }

        string table(DbExpressionBinding target)
        {
            var entitySet = ((DbScanExpression)target.Expression).Target;
            return quote(entitySet.Table ?? entitySet.Name);
        }

        string returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + string.Join(", ", ((DbNewInstanceExpression)returning).Arguments.Select(expression));
        }

        #region Queries

        Select build(DbExpression expression, string alias)
        {
            Select select;
            switch (expression)
            {
                case DbScanExpression scan:
                    return new Select { From = quote(scan.Target.Table ?? scan.Target.Name) + " " + quote(alias), Alias = alias };
                case DbNewInstanceExpression single when single.Arguments.Count == 1:
                    // The one-row source EF puts under a projection such as Any()'s CASE.
                    return new Select { From = "RDB$DATABASE " + quote(alias), Alias = alias };
                case DbFilterExpression filter:
                    select = input(filter.Input, s => s.First == null);
                    var predicate = this.expression(filter.Predicate);
                    select.Where = select.Where == null ? predicate : select.Where + " AND " + predicate;
                    return select;
                case DbProjectExpression project:
                    select = input(project.Input, s => true);
                    var row = (DbNewInstanceExpression)project.Projection;
                    var rowType = (RowType)row.ResultType.EdmType;
                    select.Columns = string.Join(", ", row.Arguments.Select((a, i) => this.expression(a) + " AS " + quote(rowType.Properties[i].Name)));
                    return select;
                case DbSortExpression sort:
                    select = input(sort.Input, s => s.First == null && s.OrderBy == null);
                    select.OrderBy = string.Join(", ", sort.SortOrder.Select(k => this.expression(k.Expression) + (k.Ascending ? "" : " DESC")));
                    return select;
                case DbLimitExpression limit:
                    select = build(limit.Argument, alias);
                    if (select.First != null)
                    {
                        select = wrap(select, alias);
                    }
                    select.First = "(" + this.expression(limit.Limit) + ")";
                    return select;
            }
            // Only scans, filters, projections, sorts, limits and the one-row source are built;
            // joins, grouping, Skip and Distinct throw here, whereas the package translates them.
            throw new NotSupportedException(expression.ExpressionKind + ": " + expression);
        }

        /// <summary>
        /// Builds the input of a relational node and names its rows for the node's expressions;
        /// an input that already projects, or that the node cannot extend, becomes a derived table.
        /// </summary>
        Select input(DbExpressionBinding binding, Func<Select, bool> canExtend)
        {
            var select = build(binding.Expression, binding.VariableName);
            if (select.Columns != null || !canExtend(select))
            {
                select = wrap(select, binding.VariableName);
            }
            aliases[binding.VariableName] = select.Alias;
            return select;
        }

        Select wrap(Select select, string alias)
        {
            return new Select { From = "(" + render(select) + ") " + quote(alias), Alias = alias };
        }

        string render(Select select)
        {
            return "SELECT "
                + (select.First != null ? "FIRST " + select.First + " " : "")
                + (select.Columns ?? quote(select.Alias) + ".*")
                + " FROM " + select.From
                + (select.Where != null ? " WHERE " + select.Where : "")
                + (select.OrderBy != null ? " ORDER BY " + select.OrderBy : "");
        }

        string newAlias()
        {
            return "T" + (++aliasCount);
        }

        #endregion

        #region Scalar expressions

        string expression(DbExpression expression)
        {
            switch (expression)
            {
                case DbPropertyExpression property:
                    return (dml ? "" : quote(aliases[((DbVariableReferenceExpression)property.Instance).VariableName]) + ".") + quote(property.Property.Name);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    return constantValue(constant.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbComparisonExpression comparison:
                    return "(" + this.expression(comparison.Left) + " " + comparisonOperator(comparison.ExpressionKind) + " " + this.expression(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + this.expression(and.Left) + " AND " + this.expression(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + this.expression(or.Left) + " OR " + this.expression(or.Right) + ")";
                case DbNotExpression not when not.Argument is DbIsEmptyExpression isEmpty:
                    return "EXISTS (" + render(build(isEmpty.Argument, newAlias())) + ")";
                case DbNotExpression not:
                    return "(NOT " + this.expression(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + this.expression(isNull.Argument) + " IS NULL)";
                case DbCaseExpression caseExpression:
                    return "CASE" + string.Concat(caseExpression.When.Select((w, i) => " WHEN " + this.expression(w) + " THEN " + this.expression(caseExpression.Then[i])))
                        + " ELSE " + this.expression(caseExpression.Else) + " END";
                case DbCastExpression cast:
                    return "CAST(" + this.expression(cast.Argument) + " AS " + castType(cast.ResultType) + ")";
            }
            // Arithmetic, LIKE and function calls, among others, throw here, whereas the package
            // renders them as Firebird SQL.
            throw new NotSupportedException(expression.ExpressionKind + ": " + expression);
        }

        /// <summary>
        /// Numbers and booleans of a query stay literals (the server must know their types in a
        /// select list); every other constant, and every value written, goes as a parameter.
        /// </summary>
        string constantValue(object value)
        {
            if (!dml)
            {
                switch (value)
                {
                    case bool b: return b ? "TRUE" : "FALSE";
                    case short _:
                    case int _:
                    case long _:
                    case decimal _:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            var parameter = new FbParameter { ParameterName = "p" + command.Parameters.Count, Value = value };
            command.Parameters.Add(parameter);
            return "@" + parameter.ParameterName;
        }

        static string comparisonOperator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return "=";
                case DbExpressionKind.NotEquals: return "<>";
                case DbExpressionKind.LessThan: return "<";
                case DbExpressionKind.LessThanOrEquals: return "<=";
                case DbExpressionKind.GreaterThan: return ">";
                case DbExpressionKind.GreaterThanOrEquals: return ">=";
            }
            throw new NotSupportedException(kind.ToString());
        }

        static string castType(TypeUsage type)
        {
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return "BOOLEAN";
                case PrimitiveTypeKind.Int16: return "SMALLINT";
                case PrimitiveTypeKind.Int32: return "INTEGER";
                case PrimitiveTypeKind.Int64: return "BIGINT";
                case PrimitiveTypeKind.Decimal: return "DECIMAL(18,4)";
                case PrimitiveTypeKind.DateTime: return "TIMESTAMP";
                case PrimitiveTypeKind.String: return "VARCHAR(32765)";
            }
            throw new NotSupportedException(type.ToString());
        }

        static string quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        #endregion
    }
}
