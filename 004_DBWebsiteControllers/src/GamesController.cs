/*
 * Runs tic-tac-toe over HTTP. The tictactoe and evil pages each store a fresh TicTacToe in the
 * session under game. Move reads a JSON body holding the player's square and an evil flag, and
 * replies with JSON. In normal play the game object records the move and picks the reply; in evil
 * mode the reply is built here from the clicked square alone and always reports a win. Move relies
 * on one of those pages having stored a game first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Specialized;
using System.Collections.Generic;
using DBServerLibrary.Attributes;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using System.Text;
using DBServerLibrary.Content;
using DBServerLibrary;
using System.Web.Script.Serialization;

namespace DBWebsite.Controllers
{
    [DefaultUri("/games/games")]
    [PathResolution(Path = "games", CaseSensitive = false)]
    public class GamesController : DBWebsiteBaseController
    {
        public GamesController()
        {
        }
        /// <summary>
        /// returns a list of games
        /// </summary>
        /// <returns></returns>
        [PathResolution(Path = "games", CaseSensitive = false)]
        public Response Games()
        {
            string content = ReadFile(GetResourcePath("games.html"))
                                .Replace("{header}", new HeadingRenderer().GetHeading())
                                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            return new Response(content, HttpStatusCode.OK, "text/html");
        }
        [PathResolution(Path = "tictactoe", CaseSensitive = false)]
        public Response Tictactoe()
        {
            Session session = Session.CurrentSession;
            // Loading this page replaces any stored game, so a reload starts a fresh board.
            if (session.Properties.ContainsKey("game"))
                session.Properties["game"] = new TicTacToe();
            else
                session.Properties.Add("game", new TicTacToe());

            string content = ReadFile(GetResourcePath("tictactoe.html"))
                                .Replace("{header}", new HeadingRenderer().GetHeading())
                                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            return new Response(content, HttpStatusCode.OK, "text/html");
        }
        [PathResolution(Path = "evil", CaseSensitive = false)]
        public Response Evil()
        {
            // The evil page also stores a fresh game, though evil-mode moves below never change
            // its squares.
            Session session = Session.CurrentSession;
            if (session.Properties.ContainsKey("game"))
                session.Properties["game"] = new TicTacToe();
            else
                session.Properties.Add("game", new TicTacToe());

            string content = ReadFile(GetResourcePath("evil.html"))
                                .Replace("{header}", new HeadingRenderer().GetHeading())
                                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            return new Response(content, HttpStatusCode.OK, "text/html");
        }
        /// <summary>
        /// input is a JSON dictionary with a move and an evil flag, turned into a NameValueCollection
        /// move => a position on the board, e.g. "-1,0"
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [PathResolution(Path = "move", CaseSensitive = false)]
        public Response Move(Request request)
        {
            // The cast below relies on a TicTacToe already being stored under game by one of the
            // two pages above.
            Session session = Session.CurrentSession;
            Tuple<int, int> next = null;
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            if (request.InputStream != null)
            {
                NameValueCollection parsedBody = null;
                try
                {
                    StreamReader sr = new StreamReader(request.InputStream);
                    string requestBody = sr.ReadToEnd();

                    // The body is percent-decoded before parsing, so JSON such as
                    // {"move":"-1,0","evil":"False"} is accepted whether it is sent plain or
                    // URL-escaped.
                    requestBody = Uri.UnescapeDataString(requestBody);

                    Dictionary<string, string> dict =
                        serializer.Deserialize<Dictionary<string, string>>(requestBody);

                    // Aggregate copies each JSON pair into a NameValueCollection that starts
                    // empty, so later code reads values by key.
                    parsedBody = dict.Aggregate(new NameValueCollection(),
                                                (seed, current) =>
                                                {
                                                    seed.Add(current.Key, current.Value);
                                                    return seed;
                                                });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("Move {0}", ex.Message));
                }
                string move = parsedBody["move"];

                TicTacToe game = (TicTacToe)session.Properties["game"];
                StringBuilder sb = new StringBuilder();
                
                try
                {
                    // Only the exact string False selects normal play; any other value, or a
                    // missing evil key, takes the evil branch.
                    if (parsedBody["evil"] == "False")
                        next = game.GetNextMove(game.StringToIndex(move));
                    else
                    {
                        // Evil mode ignores the board and builds three squares of a single row
                        // from the clicked square.
                        Tuple<int, int> origin = game.StringToIndex(move);
                        List<Tuple<int, int>> values = new List<Tuple<int, int>>();
                        if(game.IsCorner(origin))
                        {
                            // Corner example: a click on -1,-1 gives 1,1, then 1,-1, then 1,0,
                            // which fills row 1.
                            next = game.GetOppositeCorner(origin);
                        }
                        else if(game.IsCenter(origin))
                        {
                            // The centre, like the middle-row sides below, yields row -1: -1,-1,
                            // then -1,1, then -1,0.
                            next = game.IntsToIndex(-1, -1);
                        }
                        else if(origin.Item1 == 0) // first or last horizontal row
                        {
                            next = game.IntsToIndex(-1, -1);
                        }
                        else
                        {
                            // A side in column 0 gets the opposite row: -1,0 gives 1,-1, then 1,1
                            // and 1,0, while 1,0 gives row -1.
                            next = game.IntsToIndex(origin.Item1 *-1,  -1);
                        }
                        values.Add(next);
                        next = game.IntsToIndex(next.Item1, next.Item2 * -1);
                        values.Add(next);
                        next = game.IntsToIndex(next.Item1, 0);
                        values.Add(next);
                        
                        sb.Append("{\"moves\":[");
                        foreach(Tuple<int,int> value in values)
                        {
                            sb.Append("{\"move\":\"");
                            sb.Append(value.Item1);
                            sb.Append(",");
                            sb.Append(value.Item2);
                            sb.Append("\"},");
                        }
                        // A final 2,2 entry, outside the -1..1 range, closes the list, and the
                        // state sent is always Win.
                        sb.Append("{\"move\":\"2,2\"}");
                        sb.Append("], \"state\":\"");
                        sb.Append(TicTacToe.STATE.Win);
                        sb.Append("\"}");
                        return new Response(sb.ToString(), HttpStatusCode.OK, "application/json");
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(string.Format("Move {0}", ex.Message));
                    // Bad move text, such as non-numeric values or a pair whose computed index
                    // falls outside the nine-entry table, throws here and is answered with a 404
                    // JSON error.
                    return new Response("{\"error\":404, \"description\":\"Bad Request\"};", HttpStatusCode.NotFound, "application/json");
                }
                // next is null when the board is full
                if (next == null)
                    next = new Tuple<int, int>(2, 2);
                // Normal replies look like {"move":"0,0", "state":"Continue"}, with state being
                // the name of the game's STATE value after the move.
                sb.Append("{\"move\":\"");
                sb.Append(next.Item1);
                sb.Append(",");
                sb.Append(next.Item2);
                sb.Append("\", \"state\":\"");
                sb.Append(game.State);
                sb.Append("\"}");
                return new Response(sb.ToString(), HttpStatusCode.OK, "application/json");
            }
            else
                return new Response("{\"error\":404, \"description\":\"Bad Request\"};", HttpStatusCode.NotFound, "application/json");
        }
    }
}
