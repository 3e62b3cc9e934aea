/*
 * Reads and edits an object's markers through the command framework. UpdateList walks every marker
 * of a snapshot, reads its position, its duration and an XML property string holding title,
 * comment and colour, and hands all the built items to the marker list in one call. ModifyMarker,
 * AddMarker and DeleteMarker each create a command from the registry returned by PublicInterface,
 * fill it and bind it to the snapshot's object id. Each then executes it on the given sequence
 * only if CanDo succeeds and the context lock is obtained, and otherwise returns without error.
 * The property string the edit methods write has the same form that UpdateList parses.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class MarkersCommandsHandler
    {
        public static void UpdateList(IObjectSnapshot obj_snap, MarkerList markers_list)
        {
            // The marker count is unsigned, so the int loop index is cast back to uint for each
            // snapshot query.
            uint markers_count = obj_snap.GetNumberOfMarkers();
            List<MarkersListItem> lstItems = new List<MarkersListItem>();
            for (int i = 0; i < markers_count; i++)
            {
                // get position, duration, title, comment and colour
                MTime Position = obj_snap.GetMarkerPosition((uint)i);
                MTime Duration = obj_snap.GetMarkerDuration((uint)i);
                // A null property string leaves the defaults below in place: an empty title, an
                // empty comment and colour index 0.
                String Properties = obj_snap.GetMarkerProperty((uint)i, "Properties");
                String strTitle = "";
                String Comment = "";
                String Color = "0";
                if (Properties != null)
                {
                    using (XmlReader props_reader = XmlReader.Create(new StringReader(Properties)))
                    {
                        // Read moves to the first node, and the attributes are taken from that
                        // element; DecodeName reverses the EncodeLocalName used when the title was
                        // written.
                        if (props_reader.Read())
                        {
                            strTitle = XmlConvert.DecodeName(props_reader["Title"]);
                            Comment = props_reader["Comment"];
                            Color = props_reader["Color"];
                        }
                    }
                }
                // Color must hold an integer string, otherwise int.Parse throws and the list is
                // not updated.
                lstItems.Add(new MarkersListItem(markers_list, strTitle, Position, Duration, Comment, int.Parse(Color)));
            }
            // The marker list receives the whole rebuilt collection at once rather than item by
            // item.
            markers_list.UpdateMarkers(lstItems);
        }

        public static void ModifyMarker(ICommandSequence cmd_seq, IObjectSnapshot obj_snap, IMarkersListItem markerItem, String newTitle, MTime newPosition, MTime newDuration, String newComment, int newColorIdx, bool bCommit)
        {
            ICommandRegistry cmd_reg = PublicInterface.Get<ICommandRegistry>();
            if(cmd_reg == null)
                return;

            Braveren.PinnacleServices.Commands.IObjectModifyMarkerCommand cmd_modify = cmd_reg.CreateCommand<Braveren.PinnacleServices.Commands.IObjectModifyMarkerCommand>();

            cmd_modify.Index = (uint)(markerItem.ItemIndex);
            cmd_modify.NewPosition = newPosition;
            cmd_modify.NewDuration = newDuration;
            // NewProperty is assigned only when comment, title or colour differ from the item, so
            // a pure move or resize leaves it unset.
            if (markerItem.Comment != newComment ||
                markerItem.Title != newTitle ||
                markerItem.MarkerColor != newColorIdx)
            {
                // The comment is escaped for use in an attribute, and the title is name-encoded,
                // so a title "My Title" is written as "My_x0020_Title" and UpdateList decodes it
                // back.
                cmd_modify.NewProperty = "<Properties Comment=\"" + System.Security.SecurityElement.Escape(newComment) +
                    "\" Title=\"" + XmlConvert.EncodeLocalName(newTitle) + "\" Color=\"" + newColorIdx + "\"></Properties>";
            }
            // When bCommit is false the command is marked as a simulation instead of a committed
            // change.
            cmd_modify.Simulate = !bCommit;
            cmd_modify.SetObject(obj_snap.ObjectId);
            if (cmd_modify.CanDo())
            {
                // If the lock is not obtained the command is dropped with no retry and no error.
                if (cmd_seq.TryLockContext(cmd_modify, 0))
                {
                    cmd_seq.Execute(cmd_modify);
                }
            }
        }

        public static void AddMarker(ICommandSequence cmd_seq, IObjectSnapshot obj_snap, String title, MTime position, MTime duration, int color_idx)
        {
            // Only AddMarker guards against a null snapshot; the other two edit methods read
            // ObjectId directly.
            if (obj_snap != null)
            {
                ICommandRegistry cmd_reg = PublicInterface.Get<ICommandRegistry>();
                if (cmd_reg == null)
                    return;

                Braveren.PinnacleServices.Commands.IObjectAddMarkerCommand cmd_add = cmd_reg.CreateCommand<Braveren.PinnacleServices.Commands.IObjectAddMarkerCommand>();

                cmd_add.Position = position;
                cmd_add.Duration = duration;
                // A new marker always starts with an empty comment; only its title and colour come
                // from the caller.
                cmd_add.Property = "<Properties Comment=\"" + "" +
                    "\" Title=\"" + XmlConvert.EncodeLocalName(title) + "\" Color=\"" + color_idx + "\"></Properties>";
                cmd_add.SetObject(obj_snap.ObjectId);
                if (cmd_add.CanDo())
                {
                    if (cmd_seq.TryLockContext(cmd_add, 0))
                    {
                        cmd_seq.Execute(cmd_add);
                    }
                }
            }
        }

        public static void DeleteMarker(ICommandSequence cmd_seq, IObjectSnapshot obj_snap, int Index)
        {
            ICommandRegistry cmd_reg = PublicInterface.Get<ICommandRegistry>();
            if (cmd_reg == null)
                return;

            Braveren.PinnacleServices.Commands.IObjectRemoveMarkerCommand cmd_remove = cmd_reg.CreateCommand<Braveren.PinnacleServices.Commands.IObjectRemoveMarkerCommand>();
            // Index is cast to uint, so the caller must pass a non-negative marker position.
            cmd_remove.Index = (uint)Index;
            cmd_remove.SetObject(obj_snap.ObjectId);
            if (cmd_remove.CanDo())
            {
                if (cmd_seq.TryLockContext(cmd_remove, 0))
                {
                    cmd_seq.Execute(cmd_remove);
                }
            }
        }
    }
}
