// Stand-in for LiveCharts, the WPF chart library (a renderer, not served here): the values
// collection and the mapper registration that the program calls. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiveCharts.Configurations;

namespace LiveCharts
{
    /// <summary>The points of one chart series.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    /// <summary>Builds mappers from a point type to chart coordinates.</summary>
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }

    /// <summary>Keeps the mapper registered for each point type.</summary>
    public static class Charting
    {
        private static readonly Dictionary<Type, object> mappers = new Dictionary<Type, object>();

        public static void For<T>(object mapper)
        {
            mappers[typeof(T)] = mapper;
        }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>Maps a point to its x and y coordinates.</summary>
    public class CartesianMapper<T>
    {
        public Func<T, double> XFunc { get; private set; }
        public Func<T, double> YFunc { get; private set; }

        public CartesianMapper<T> X(Func<T, double> x)
        {
            XFunc = x;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            YFunc = y;
            return this;
        }
    }
}
