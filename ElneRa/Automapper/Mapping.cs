using AutoMapper;
using Cloud = ElneRa.Core.Cloud;
using Models = ElneRa.Core.Models;

namespace ElneRa.Automapper
{
    /// <summary>
    /// Maps the local project tree to the cloud's and back. Members are matched by name; enums
    /// travel as their names, and private setters (Elongation) are written by the mapper.
    /// </summary>
    public static class Mapping
    {
        public static MapperConfiguration GetMapperConfiguration()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<System.Windows.Point, Cloud.Point>()
                    .ConvertUsing(p => new Cloud.Point { X = p.X, Y = p.Y });
                // A bolt without a trigger in the cloud gets the origin, as a new bolt has.
                cfg.CreateMap<Cloud.Point, System.Windows.Point>()
                    .ConvertUsing(p => p == null ? default(System.Windows.Point) : new System.Windows.Point(p.X, p.Y));

                cfg.CreateMap<Models.Project, Cloud.Project>();
                cfg.CreateMap<Cloud.Project, Models.Project>()
                    .ConstructUsing(p => new Models.Project(p.ProjectName));

                cfg.CreateMap<Models.ProjectGroup, Cloud.Group>();
                cfg.CreateMap<Cloud.Group, Models.ProjectGroup>();

                cfg.CreateMap<Models.Bolt, Cloud.Bolt>();
                cfg.CreateMap<Cloud.Bolt, Models.Bolt>();

                cfg.CreateMap<Models.Elongation, Cloud.Elongation>();
                cfg.CreateMap<Cloud.Elongation, Models.Elongation>();
            });
        }
    }
}
