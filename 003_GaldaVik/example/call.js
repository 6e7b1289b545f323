// Calls one of GaldaVik's jobs through edge-js, as the Node.js program does:
//   node call.js TYPE METHOD [JSON_INPUT]     e.g. node call.js Extensions HelloWorld '"you"'
const path = require('path');
const edge = require('edge-js');

const [typeName, methodName, input] = process.argv.slice(2);
const job = edge.func({
    assemblyFile: path.join(__dirname, '../src/bin/Debug/net48/GaldaVik.dll'),
    typeName: 'GaldaVik.' + typeName,
    methodName: methodName
});
job(input === undefined ? null : JSON.parse(input), (error, result) => {
    if (error) {
        console.error(error);
        process.exitCode = 1;
    } else {
        console.log(JSON.stringify(result));
    }
});
