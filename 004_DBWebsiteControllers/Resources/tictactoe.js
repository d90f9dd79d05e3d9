// Posts each move of the player (O) to games/move and marks the computer's answer (X).
function mark(move, symbol) {
    var square = document.getElementsByName(move)[0];
    if (square) {
        square.textContent = symbol;
        square.disabled = true;
    }
}

function play(square) {
    mark(square.name, "O");
    var body = encodeURIComponent(JSON.stringify({ move: square.name, evil: evil }));
    var request = new XMLHttpRequest();
    request.open("POST", "../games/move");
    request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    request.onload = function () {
        var reply = JSON.parse(request.responseText);
        var moves = reply.moves || [reply];
        moves.forEach(function (m) { mark(m.move, "X"); });
        document.getElementById("state").textContent = reply.state;
    };
    request.send(body);
}

Array.prototype.forEach.call(document.querySelectorAll(".board button"), function (square) {
    square.onclick = function () { play(square); };
});
