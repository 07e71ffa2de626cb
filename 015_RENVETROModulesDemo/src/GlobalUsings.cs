global using Prism.Events;
