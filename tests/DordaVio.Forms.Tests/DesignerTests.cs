/*
 * Exercises the workspace designer's pieces on a bare DesignSurface. NewHost adds name-creation
 * and menu-command services to the surface's host. One test builds a workspace, saves it to XML
 * through WorkspaceXml and loads it into a second surface. Another deletes a selected control
 * through the menu service, and a third drives the toolbox control through IToolboxService. Each
 * surface is disposed at the end of its using block, so nothing carries between tests.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xunit;

namespace DordaVio.Forms.Tests
{
    /// <summary>
    /// WorkspaceDesigner itself needs WindowsFormsDesignerOptionService, which Mono does not
    /// implement; these tests set up a design surface with the designer's own services the way
    /// WorkspaceDesigner.InitializeDesigner does, and run its load, save, menu and toolbox steps.
    /// </summary>
    public class DesignerTests
    {
        private static IDesignerHost NewHost(DesignSurface surface, MenuService menus)
        {
            IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            host.AddService(typeof(INameCreationService), new NameCreationService());
            // The caller passes the MenuService in, so a test can keep its reference and invoke
            // commands on the same instance the host uses.
            host.AddService(typeof(IMenuCommandService), menus);
            return host;
        }

        [Fact]
        public void SavedWorkspaceLoadsBackWithNamesPropertiesAndLocks()
        {
            string xml;
            using (DesignSurface surface = new DesignSurface())
            {
                IDesignerHost host = NewHost(surface, new MenuService());
                UserControl root = (UserControl)host.CreateComponent(typeof(UserControl));
                root.Size = new Size(1024, 768);
                Panel panel = (Panel)host.CreateComponent(typeof(Panel));
                Button button = (Button)host.CreateComponent(typeof(Button));
                button.Text = "Start";
                button.Location = new Point(12, 34);
                // Locked is a design-time property supplied for the designer rather than a Button
                // member, so it is set through TypeDescriptor. The loaded workspace must then
                // report it in its selection rules.
                TypeDescriptor.GetProperties(button)["Locked"].SetValue(button, true);
                panel.Controls.Add(button);
                root.Controls.Add(panel);
                // A second, unlocked button placed directly on the root gives the loader a control
                // to contrast with the locked one and a second name, button2.
                root.Controls.Add((Control)host.CreateComponent(typeof(Button)));

                WorkspaceXml writer = new WorkspaceXml { DesignerHost = host };
                writer.SerializeComponent(host.RootComponent);
                // The XML is kept as a string, so the first surface is disposed before the second
                // one loads it.
                writer.SaveToString(out xml);
            }

            using (DesignSurface surface = new DesignSurface())
            {
                IDesignerHost host = NewHost(surface, new MenuService());
                WorkspaceXml reader = new WorkspaceXml { DesignerHost = host };
                reader.LoadFromString(xml);

                Control root = (Control)host.RootComponent;
                // Names are restored from the XML: button1 is still inside panel1, button2 is on
                // the root, and the children keep their saved order.
                Assert.Equal("userControl1", root.Site.Name);
                Assert.Equal(new Size(1024, 768), root.Size);
                Assert.Equal(new[] { "panel1", "button2" }, root.Controls.Cast<Control>().Select(c => c.Site.Name));
                Button button = (Button)host.Container.Components["button1"];
                Assert.Same(root.Controls[0], button.Parent);
                Assert.Equal("Start", button.Text);
                Assert.Equal(new Point(12, 34), button.Location);
                // SelectionRules is looked up by control, and only the button locked before saving
                // lists Locked.
                Assert.Contains("Locked", reader.SelectionRules[button]);
                Assert.DoesNotContain("Locked", reader.SelectionRules[(Control)host.Container.Components["button2"]]);
            }
        }

        [Fact]
        public void EditDeleteRemovesTheSelectionThroughTheMenuService()
        {
            using (DesignSurface surface = new DesignSurface())
            {
                MenuService menus = new MenuService();
                IDesignerHost host = NewHost(surface, menus);
                Control root = (Control)host.CreateComponent(typeof(UserControl));
                Button button = (Button)host.CreateComponent(typeof(Button));
                root.Controls.Add(button);
                ((ISelectionService)host.GetService(typeof(ISelectionService))).SetSelectedComponents(new[] { button });

                // Delete is handled for the current selection through the host's menu service,
                // which removes the button from its parent.
                Assert.True(menus.GlobalInvoke(StandardCommands.Delete));
                Assert.Empty(root.Controls);
                Assert.False(menus.GlobalInvoke(StandardCommands.Undo));
            }
        }

        [Fact]
        public void ToolboxListsTheConfiguredControlsAndReturnsToThePointerOnceOneIsDrawn()
        {
            using (DesignSurface surface = new DesignSurface())
            using (ToolboxControl toolbox = new ToolboxControl(surface, "<Controls><Control type='" + typeof(Button).AssemblyQualifiedName + "'/><Control type='" + typeof(Label).AssemblyQualifiedName + "'/></Controls>"))
            {
                IToolboxService service = toolbox;
                Assert.Equal(new[] { "Button", "Label" }, service.GetToolboxItems().Cast<ToolboxItem>().Select(i => i.DisplayName));
                Assert.Null(service.GetSelectedToolboxItem());

                ToolboxItem label = service.GetToolboxItems()[1];
                service.SetSelectedToolboxItem(label);
                Assert.Same(label, service.GetSelectedToolboxItem());
                // Serializing the selected item produces data that IsToolboxItem recognises as a
                // toolbox item.
                Assert.True(service.IsToolboxItem(service.SerializeToolboxItem(label)));

                // Reporting the selected item as used clears the selection, which returns the
                // toolbox to the pointer after a control is drawn.
                service.SelectedToolboxItemUsed();
                Assert.Null(service.GetSelectedToolboxItem());
            }
        }
    }
}
