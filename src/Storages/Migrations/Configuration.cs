namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages.Migrations
{
    using System.Data.Entity.Migrations;

    /// <summary>
    /// The schema follows the model through automatic migrations.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<PluginDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
        }
    }
}
