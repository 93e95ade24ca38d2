/*
 * Builds a fixed four-entry type list once, but GetName resolves ids against WorkoutService's
 * eight-entry interval list instead.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rhino.NortaRex.Services
{
    public class WorkoutTypeService
    {
        private static List<Model.WorkoutType> _All;
        private WorkoutService _workoutService;
        static WorkoutTypeService()
        {
            _All = new List<Model.WorkoutType>();
            _All.Add(new Model.WorkoutType() { Id = 1, Name = "甜区" });
            _All.Add(new Model.WorkoutType() { Id = 2, Name = "耐力" });
            _All.Add(new Model.WorkoutType() { Id = 3, Name = "冲刺" });
            _All.Add(new Model.WorkoutType() { Id = 4, Name = "FTP测试" });
        }
        public WorkoutTypeService()
        {
            // Each instance creates a WorkoutService, which creates its own member-workout service
            // and API client.
            _workoutService = new WorkoutService();
        }
        public List<Model.WorkoutType> GetAll()
        {
            return _All;
        }

        public string GetName(int id)
        {
            var type = _workoutService.GetTypes().SingleOrDefault(t => t.Id == id);
            if (type != null)
            {
                return type.Name;
            }

            return "";
        }
    }
}
